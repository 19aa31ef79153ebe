// Names a connection point across machines: its node and its index on that node.
public unsafe struct ConnectionPointNetworkIdentifier {
    public NodeNetworkIdentifier nodeNetworkIdentifier;
    public int connectionIndex;

    /// <summary>
    /// Walks from the point to its owning node, then to that node's owning prop, so another machine
    /// can find the point again by the prop's prototype and position.
    /// </summary>
    public ConnectionPointNetworkIdentifier(World world, ConnectionPoint* point) {
        Node* node = world.get(point->owner);
        nodeNetworkIdentifier = new NodeNetworkIdentifier {
            propNetworkIdentifier = new PropNetworkIdentifier(world.get(node->owner)),
            nodeIndex = node->indexInOwner,
        };
        connectionIndex = point->indexInOwner;
    }

    public ConnectionPoint* tryGet(World world) {
        Node* node = nodeNetworkIdentifier.tryGet(world);
        // An index outside the node's points gives null instead of a lookup; for example, index 3
        // on a node with 3 points.
        if (node == null || connectionIndex < 0 || connectionIndex >= node->connectionPointCount) return null;
        return world.tryGet(node->getConnectionPoint(connectionIndex));
    }
}
