// Multi-part salvage: one bit per part, set once the part is taken.
public struct MultiPartExtraData {
    public ulong collected;
    public bool getCollected(int i) => ((collected >> i) & 1) != 0;
    public void setCollected(int i, bool value) { if (value) collected |= 1ul << i; else collected &= ~(1ul << i); }
}
