// Access server: the sector it opens, its level-up timer (MaxValue = idle) and its removable parts.
public struct AccessServerExtraData {
    public SectorId sector;
    public int lastCycleLength;
    public int lastEffort;
    public ulong nextLevelUpTick;
    public ulong collected;
    public bool getCollected(int i) => ((collected >> i) & 1) != 0;
    public void setCollected(int i, bool value) { if (value) collected |= 1ul << i; else collected &= ~(1ul << i); }
}
