// Names a node across machines: its prop and its index on that prop.
public unsafe struct NodeNetworkIdentifier {
    public PropNetworkIdentifier propNetworkIdentifier;
    public int nodeIndex;

    public Node* tryGet(World world) {
        Prop* prop = propNetworkIdentifier.tryGet(world);
        if (prop == null || nodeIndex < 0 || nodeIndex >= prop->nodeCount) return null;
        return world.tryGet(prop->getNode(nodeIndex));
    }
}
