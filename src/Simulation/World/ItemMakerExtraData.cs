// Consolidator and Sublimator: items made over time into a store the player empties.
public struct ItemMakerExtraData {
    public int connectionCount;
    public int storedCount;
    public int maxStored;
    public int inputCount;
    public int maxInput;
    public ulong nextMakeTick;
}
