// A group of connection points on a prop (or on no prop, in tests) that is satisfied as a whole: see NodeLogic.
// Lives in world.nodes; the first field is the slab header.
public unsafe struct Node {
    public const int MAX_CONNECTION_POINTS = 16;

    public SlabHeader slabHeader;
    public PropHandle owner;
    public int indexInOwner;
    public int connectionPointCount;
    public bool dependsOnNode0;
    public bool satisfied;
    fixed ulong connectionPoints[MAX_CONNECTION_POINTS]; // ConnectionPointHandle each

    public NodeHandle getHandleToSelf() => new NodeHandle { real = new RealHandle { v = slabHeader.index, _playerIndexAndGeneration = slabHeader._playerIndexAndGeneration } };

    public ConnectionPointHandle getConnectionPoint(int i) {
        SUtil.ReleaseAssert(i >= 0 && i < connectionPointCount, "connection point index out of range");
        fixed (ulong* p = connectionPoints) return ((ConnectionPointHandle*)p)[i];
    }

    public void addConnectionPoint(ConnectionPointHandle handle) {
        SUtil.ReleaseAssert(connectionPointCount < MAX_CONNECTION_POINTS, "too many connection points on a node");
        fixed (ulong* p = connectionPoints) ((ConnectionPointHandle*)p)[connectionPointCount++] = handle;
    }

    public NodeBody body() => PiperMain.p.game.syncer?.propSyncer?.tryGet(getHandleToSelf());
}
