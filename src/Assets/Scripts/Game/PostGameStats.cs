/// <summary>
/// Snapshots a world's end-of-game figures: playtime from its tick count, plus pipe, pod and
/// particle counts from its goal data and the pipe length from LevelStatsLogger.
/// </summary>
public class PostGameStats {
    public ulong playtimeSeconds;
    public uint pipesUsed;
    public uint podsConstructed;
    public uint particlesFabricated;
    public int pipeMetres;

    public static PostGameStats Capture(World world) {
        // Integer division drops any part second of playtime, and the int cast on the pipe length
        // drops any fraction.
        return new PostGameStats {
            playtimeSeconds = world.data.currentTick / Constants.TICKS_PER_SECOND,
            pipesUsed = world.data.goalData.pipesUsedIncludingReverted,
            pipeMetres = (int)LevelStatsLogger.CalculatePipeMetres(world),
            podsConstructed = world.data.goalData.podsConstructed,
            particlesFabricated = world.data.goalData.particlesFabricated,
        };
    }
}
