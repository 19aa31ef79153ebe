// Progress toward the goals: substrate research points (0..1000 per substrate), life support, the end sequence,
// statistics for the post-game screen and the debug cheats.
public struct GoalData {
    /// <summary>
    /// Rises by the per-second rate over TICKS_PER_SECOND each tick, capped at 1000.
    /// </summary>
    public float researchPointsProduced;
    public int substratesClaimed;
    /// <summary>
    /// Clamped at 0 each tick; never goes negative.
    /// </summary>
    public double lifeSupportPointsRemaining;
    public bool hasBeenToSubstrateMaker;
    public bool endSequenceStarted;
    public bool debugTechCheat;
    public bool debugAccessCheat;
    public uint pipesUsedIncludingReverted;
    public uint podsConstructed;
    public uint particlesFabricated;
}
