using System;

// The three numbers the post-game screen reports: how long the journey
// took, how many humans survived, and how many died by the ship's arrival.
public struct PostGameStats
{
    public double journeySeconds;
    public ulong humansSurvived;
    public ulong deaths;

    public static PostGameStats Capture(World world)
    {
        // A null world gives all zeros.
        if (world == null)
        {
            return default;
        }

        // The journey length is a fixed base plus the elapsed game time plus
        // the remaining time until arrival.
        ShipVoyage.ArrivalEstimate estimate = ShipVoyage.EstimateArrival();
        // All three terms are seconds.
        double journeySeconds = Constants.timeAlreadyUnderway +
                                ShipVoyage.ElapsedGameSeconds +
                                estimate.TimeUntilArrival;

        // The reclaimers active right now are assumed to stay active until arrival.
        ulong deaths = HumansWastedAtArrival(world, estimate.ShipTimeUntilArrival,
                                             PropLogic.countActiveImplantReclaimers(world));
        return new PostGameStats
        {
            journeySeconds = journeySeconds,
            humansSurvived = Constants.humansOnBoard - deaths,
            deaths = deaths,
        };
    }

    // Extrapolates from the humans already wasted: every 5 ship-seconds until
    // arrival, each active reclaimer adds one more, capped at the total.
    public static ulong HumansWastedAtArrival(World world, double shipSecondsUntilArrival, int reclaimers)
    {
        // Negative time counts as zero, and only whole periods count. At 2.9 periods left, each
        // reclaimer adds 2.
        double extraSeconds = Math.Floor(Math.Max(0d, shipSecondsUntilArrival) / Constants.implantReclaimerSecondsPerHuman);
        double deaths = world.data.humansWasted + reclaimers * extraSeconds;
        // The cap keeps humansSurvived from underflowing and keeps the ulong cast in range.
        return deaths >= Constants.humansOnBoard
            ? Constants.humansOnBoard
            : (ulong)deaths;
    }
}
