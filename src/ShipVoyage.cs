/*
 * Models the ship's remaining relativistic voyage and the two deadlines set against it: machine
 * corruption, which comes sooner as more collectors are active, and cryo failure, scaled by the
 * number of implant reclaimers. The static fields fix the voyage's starting state once, as if the
 * ship had already flown Constants.timeAlreadyUnderway seconds from rest. Properties then combine
 * that state with elapsed game ticks. EstimateArrival splits the trip at the corruption moment and
 * flies the rest with the corrupted acceleration. CryoFailureNever and ArrivalBeatsCryoFailure
 * compare its ship time with the cryo deadline, and the collector and reclaimer counts come from
 * throttled per-world caches.
 */
using System;
using UnityEngine;

public static class ShipVoyage
{
    /// <summary>
    /// Distance covered after Constants.timeAlreadyUnderway seconds, starting at speed 0 under the
    /// minimum acceleration. It is evaluated once when the class is first used, so later changes to
    /// those inputs are not seen.
    /// </summary>
    public static readonly double startDistance = RelativisticVoyage.GetDistanceAtTime(
        RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance), 0,
        RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
        1.49896229e+8, Constants.timeAlreadyUnderway);

    /// <summary>
    /// Speed reached at that same moment on the same trajectory; with startDistance it is the state
    /// from which every calculation below restarts the voyage.
    /// </summary>
    public static readonly double startSpeed = RelativisticVoyage.GetSpeedAtTime(
        RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance), 0,
        RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
        1.49896229e+8, Constants.timeAlreadyUnderway).SpeedMs;

    /// <summary>
    /// Metres left from that starting point; everything below measures progress from here, not from
    /// the original departure.
    /// </summary>
    public static double RemainingDistance => RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance) - startDistance;

    /// <summary>
    /// Game time derived from the world's tick counter rather than Unity's clock, so it follows the
    /// loaded world.
    /// </summary>
    public static double ElapsedGameSeconds => PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND;
    /// <summary>
    /// Converted to m/s² once. maxSpeed is the speed cap for every uncorrupted calculation and
    /// matches the literal used for startDistance and startSpeed.
    /// </summary>
    private static readonly double acceleration = RelativisticVoyage.GravityToMs2(Constants.minAcceleration);
    private static readonly double maxSpeed = 1.49896229e+8;

    // Exponential regression: t_fail = 1,409,659,200 * 1.265^reclaimers
    public static double CryoFailureDuration => Constants.cryoFailureDuration * Math.Pow(Constants.cryoFailureModPerReclaimer, ActiveImplantReclaimers);

    /// <summary>
    /// Seconds of Time.time between recounts, shared by the collector and reclaimer caches.
    /// </summary>
    private const float collectorRecountInterval = 2f;
    /// <summary>
    /// Last CryoFailureNever result, valid only while neverFrame equals the current frame.
    /// </summary>
    private static bool neverCached;
    /// <summary>
    /// Goes negative once elapsed time passes the failure duration; SecondsUntilCryoFailure and
    /// CryoFailureText apply the never case on top of it.
    /// </summary>
    public static double RawSecondsUntilCryoFailure => CryoFailureDuration - ElapsedGameSeconds;
    /// <summary>
    /// Infinity when failure is ruled out, so a finite arrival always compares as earlier.
    /// </summary>
    public static double SecondsUntilCryoFailure => CryoFailureNever ? double.PositiveInfinity : RawSecondsUntilCryoFailure;
    public static string CryoFailureText => CryoFailureNever ? "Never" : Utils.formatSecondsAsTime(RawSecondsUntilCryoFailure);

    /// <summary>
    /// -1 never equals Time.frameCount, so the first read always computes.
    /// </summary>
    private static int neverFrame = -1;

    public static bool CryoFailureNever
    {
        get
        {
            // Memoized per frame because each evaluation runs a full EstimateArrival. Later reads
            // in the same frame reuse the result even if ticks advanced meanwhile.
            if (neverFrame == Time.frameCount) return neverCached;
            neverFrame = Time.frameCount;
            ArrivalEstimate estimate = EstimateArrival();
            // True when the humans counted as lost by arrival already reach the number on board,
            // or when the cryo deadline lies beyond the remaining ship time to arrival.
            neverCached =
                PostGameStats.HumansWastedAtArrival(PiperMain.p.game.world, estimate.ShipTimeUntilArrival, ActiveImplantReclaimers) >= Constants.humansOnBoard ||
                RawSecondsUntilCryoFailure > estimate.ShipTimeUntilArrival;
            return neverCached;
        }
    }

    /// <summary>
    /// Full uncorrupted trajectory from the starting state; ignores both elapsed time and
    /// corruption.
    /// </summary>
    public static RelativisticVoyage.VoyageResult Calculate()
    {
        return RelativisticVoyage.Calculate(
            RemainingDistance,
            startSpeed,
            acceleration,
            maxSpeed
        );
    }

    /// <summary>
    /// Cache for ActiveCollectors: the world last counted, its count, and the Time.time of the next
    /// recount.
    /// </summary>
    private static World countedWorld;
    private static int activeCollectors;
    private static float nextRecountTime;

    public static int ActiveCollectors
    {
        get
        {
            var currentWorld = PiperMain.p.game.world;
            // Switching worlds forces an immediate recount so one world's count is never reported
            // for another. Otherwise the value can trail real changes by up to
            // collectorRecountInterval seconds.
            if (currentWorld != countedWorld || Time.time >= nextRecountTime)
            {
                countedWorld = currentWorld;
                activeCollectors = PropLogic.countActiveCollectors(currentWorld);
                nextRecountTime = Time.time + collectorRecountInterval;
            }
            return activeCollectors;
        }
    }

    /// <summary>
    /// Same throttled cache as ActiveCollectors, with separate fields so the two counts refresh
    /// independently.
    /// </summary>
    private static World reclaimersCountedWorld;
    private static int activeImplantReclaimers;
    private static float nextReclaimerRecountTime;

    public static int ActiveImplantReclaimers
    {
        get
        {
            var currentWorld = PiperMain.p.game.world;
            if (currentWorld != reclaimersCountedWorld || Time.time >= nextReclaimerRecountTime)
            {
                reclaimersCountedWorld = currentWorld;
                activeImplantReclaimers = PropLogic.countActiveImplantReclaimers(currentWorld);
                nextReclaimerRecountTime = Time.time + collectorRecountInterval;
            }
            return activeImplantReclaimers;
        }
    }

    /// <summary>
    /// Collectors beyond corruptionMaxCollectors add nothing; each counts as a share of 20.0 that
    /// shortens maxCorruptionTime linearly, and the result never drops below zero. Example: with a
    /// cap of at least 5, five collectors give 0.25, which removes 1,537,380,000 seconds before
    /// elapsed time is subtracted.
    /// </summary>
    public static double TimeUntilCorruption(int collectors)
    {
        var percentageFilled = Math.Min(collectors, Constants.corruptionMaxCollectors) / 20.0;
        var totalSeconds = Constants.maxCorruptionTime + (-6_149_520_000 * percentageFilled);
        return Math.Max(0, totalSeconds - ElapsedGameSeconds);
    }


    /// <summary>
    /// Uses the throttled count, so it can lag a collector change by up to two seconds.
    /// </summary>
    public static double TimeUntilCorruption() => TimeUntilCorruption(ActiveCollectors);


    /// <summary>
    /// Both durations run from now: TimeUntilArrival on the ElapsedGameSeconds clock, and
    /// ShipTimeUntilArrival as ship time from RelativisticVoyage.
    /// </summary>
    public readonly struct ArrivalEstimate
    {
        public double TimeUntilArrival { get; }
        public double ShipTimeUntilArrival { get; }

        public ArrivalEstimate(double timeUntilArrival, double shipTimeUntilArrival)
        {
            TimeUntilArrival = timeUntilArrival;
            ShipTimeUntilArrival = shipTimeUntilArrival;
        }
    }

    public static ArrivalEstimate EstimateArrival()
    {
        // Speed cap for the corrupted phase, used instead of maxSpeed.
        const double uncappedSpeed = 299_792_457.70020753;

        double currentDistance = RemainingDistance;
        double currentSpeed = startSpeed;
        double currentGravity = acceleration;

        var full = RelativisticVoyage.Calculate(currentDistance, currentSpeed, currentGravity, maxSpeed);

        // Clamped so the estimate stays at arrival instead of extrapolating past it. shipTimeAtNow
        // is then the ship time already spent.
        double currentGameTime = Math.Min(ElapsedGameSeconds, full.TimeUntilArrival);
        double shipTimeAtNow = RelativisticVoyage.GetShipTimeAtTime(
            currentDistance, currentSpeed, currentGravity, maxSpeed, currentGameTime);

        // TimeUntilCorruption already subtracts elapsed time, so this is the absolute game time of
        // corruption, or now if none remains.
        double targetGameTime = currentGameTime + TimeUntilCorruption();

        // Corruption at or after arrival: the rest of the uncorrupted trajectory is the answer.
        if (targetGameTime >= full.TimeUntilArrival)
        {
            return new ArrivalEstimate(
                full.TimeUntilArrival - currentGameTime,
                full.ShipElapsedTime - shipTimeAtNow);
        }

        // Ship-time accrued from now until corruption.
        double shipTimeAtTarget = RelativisticVoyage.GetShipTimeAtTime(
            currentDistance, currentSpeed, currentGravity, maxSpeed, targetGameTime);
        double shipTimeFromNowToTarget = shipTimeAtTarget - shipTimeAtNow;

        double distAtTarget = RelativisticVoyage.GetDistanceAtTime(
            currentDistance, currentSpeed, currentGravity, maxSpeed, targetGameTime);
        // GetDistanceAtTime returns distance covered, so the difference is what is left after
        // corruption.
        double remainingAfterTarget = currentDistance - distAtTarget;

        // No corrupted phase is needed if the distance is already covered by the corruption
        // moment.
        if (remainingAfterTarget <= 0)
        {
            return new ArrivalEstimate(
                targetGameTime - currentGameTime,
                shipTimeFromNowToTarget);
        }

        // Corrupted phase restarts from the speed and remaining distance at corruption, using
        // corruptedAcceleration and the raised cap. Its times are added to the pre-corruption
        // part.
        double speedAtTarget = RelativisticVoyage.GetSpeedAtTime(
            currentDistance, currentSpeed, currentGravity, maxSpeed, targetGameTime).SpeedMs;
        var uncapped = RelativisticVoyage.Calculate(
            remainingAfterTarget, speedAtTarget,
            RelativisticVoyage.GravityToMs2(Constants.corruptedAcceleration), uncappedSpeed);

        return new ArrivalEstimate(
            targetGameTime - currentGameTime + uncapped.TimeUntilArrival,
            shipTimeFromNowToTarget + uncapped.ShipElapsedTime);
    }

    /// <summary>
    /// When CryoFailureNever holds, the right side is infinity and any finite estimate returns
    /// true. EstimateArrival can run twice here unless CryoFailureNever is already cached this
    /// frame.
    /// </summary>
    public static bool ArrivalBeatsCryoFailure() => EstimateArrival().ShipTimeUntilArrival < SecondsUntilCryoFailure;
}
