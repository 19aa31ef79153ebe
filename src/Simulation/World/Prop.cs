// A placed prop: prototype, transform, its nodes (at most MAX_NODES) and upgrade bits, and its per-prototype data.
// Lives in world.props; the first field is the slab header.
public unsafe struct Prop {
    public const int MAX_NODES = 6;

    public SlabHeader slabHeader;
    public PropPrototypeId prototypeId;
    public byte upgradeFlags;
    public int nodeCount;
    public Vec3f position;
    public Vec3f eulerRotation;
    fixed ulong nodes[MAX_NODES]; // NodeHandle each
    public PropExtraData data;

    public PropHandle getHandleToSelf() => new PropHandle { real = new RealHandle { v = slabHeader.index, _playerIndexAndGeneration = slabHeader._playerIndexAndGeneration } };

    public NodeHandle getNode(int i) {
        SUtil.ReleaseAssert(i >= 0 && i < nodeCount, "node index out of range");
        fixed (ulong* p = nodes) return ((NodeHandle*)p)[i];
    }

    public void addNode(NodeHandle handle) {
        SUtil.ReleaseAssert(nodeCount < MAX_NODES, "too many nodes on a prop");
        fixed (ulong* p = nodes) ((NodeHandle*)p)[nodeCount++] = handle;
    }

    public bool getUpgraded(int i) => Bit.get(upgradeFlags, i);
    public void setUpgraded(int i, bool value) => Bit.set(ref upgradeFlags, i, value);
}
