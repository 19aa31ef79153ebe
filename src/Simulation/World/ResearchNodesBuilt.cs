// Which research already has its node placed (one node per research).
public struct ResearchNodesBuilt {
    public ulong built;

    public bool getNodeBuilt(ResearchId id) => ((built >> (int)id) & 1) != 0;

    public void setNodeBuilt(ResearchId id, bool value) {
        if (value) built |= 1ul << (int)id; else built &= ~(1ul << (int)id);
    }
}
