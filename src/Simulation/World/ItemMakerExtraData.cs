// Consolidator and Sublimator: items made over time into a store the player empties. Vending Machine: the Obtainium
// inserted into it (inputCount, up to maxInput) that pays for what it sells.
public struct ItemMakerExtraData {
    /// <summary>
    /// Satisfied-node count from the last tick; a change triggers a reschedule.
    /// </summary>
    public int connectionCount;
    public int storedCount;
    public int maxStored;
    public int inputCount;
    public int maxInput;
    /// <summary>
    /// ulong.MaxValue means nothing is scheduled.
    /// </summary>
    public ulong nextMakeTick;
}
