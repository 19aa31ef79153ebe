// Which research is unlocked. None and Base always are; allUnlocked (the debug tech cheat, mirrored by the tick) unlocks all.
public struct ResearchData {
    public ulong unlocked;
    public bool allUnlocked;

    public bool getUnlocked(ResearchId id) =>
        id == ResearchId.None || id == ResearchId.Base || allUnlocked || ((unlocked >> (int)id) & 1) != 0;

    public void setUnlocked(ResearchId id, bool value) {
        if (value) unlocked |= 1ul << (int)id; else unlocked &= ~(1ul << (int)id);
    }
}
