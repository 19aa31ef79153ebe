using System;

// The ship's voyage at constant proper acceleration, in SI units: it sets out at startSpeed into a trip of distance
// metres, accelerates at acceleration (as felt on board) until it reaches maxSpeed, then coasts until it arrives.
// Times are in the trip's rest frame (the game's clock), ship time is the time that passes on board; the voyage ends at
// arrival, so later times give the arrival's values.
public static class RelativisticVoyage
{
    private const double C = 299_792_458.0;
    private const double StandardGravity = 9.80665;
    private const double MetresPerLightYear = 9_460_730_472_580_800.0;

    public readonly struct VoyageResult
    {
        public double TimeUntilArrival { get; }
        public double ShipElapsedTime { get; }

        public VoyageResult(double timeUntilArrival, double shipElapsedTime)
        {
            TimeUntilArrival = timeUntilArrival;
            ShipElapsedTime = shipElapsedTime;
        }
    }

    public readonly struct VoyageSpeed
    {
        public double SpeedMs { get; }

        public VoyageSpeed(double speedMs)
        {
            SpeedMs = speedMs;
        }
    }

    public static double LightYearsToMetres(double lightYears) => lightYears * MetresPerLightYear;

    public static double GravityToMs2(double g) => g * StandardGravity;

    /// <summary>
    /// The acceleration must be nonzero, because every formula in Plan divides by it. Speeds must
    /// stay below c.
    /// </summary>
    public static VoyageResult Calculate(double distance, double startSpeed, double acceleration, double maxSpeed)
    {
        var plan = new Plan(distance, startSpeed, acceleration, maxSpeed);
        return new VoyageResult(plan.arrival, plan.shipTimeAt(plan.arrival));
    }

    public static double GetDistanceAtTime(double distance, double startSpeed, double acceleration, double maxSpeed, double time)
    {
        var plan = new Plan(distance, startSpeed, acceleration, maxSpeed);
        // Times past arrival are clamped, so the distance stops at the full trip distance.
        return plan.distanceAt(Math.Min(time, plan.arrival));
    }

    public static VoyageSpeed GetSpeedAtTime(double distance, double startSpeed, double acceleration, double maxSpeed, double time)
    {
        var plan = new Plan(distance, startSpeed, acceleration, maxSpeed);
        return new VoyageSpeed(speedOf(plan.properVelocityAt(Math.Min(time, plan.arrival))));
    }

    public static double GetShipTimeAtTime(double distance, double startSpeed, double acceleration, double maxSpeed, double time)
    {
        var plan = new Plan(distance, startSpeed, acceleration, maxSpeed);
        return plan.shipTimeAt(Math.Min(time, plan.arrival));
    }

    // Proper velocity u = γv grows by the proper acceleration a each rest-frame second, so while accelerating
    // x = c²/a (γ - γ0) and τ = c/a (asinh(u/c) - asinh(u0/c)); while coasting both grow linearly.
    private readonly struct Plan
    {
        private readonly double a;
        private readonly double u0;
        private readonly double uCruise;
        private readonly double accelerationEnd; // rest-frame time the cruising speed is reached
        private readonly double accelerationDistance;
        public readonly double arrival;

        public Plan(double distance, double startSpeed, double acceleration, double maxSpeed)
        {
            a = acceleration;
            u0 = properVelocity(startSpeed);
            // already faster than the cap: no acceleration, it coasts at its speed
            uCruise = Math.Max(u0, properVelocity(maxSpeed));
            // Example: from rest at 1 g with maxSpeed 0.6c, uCruise is 0.75c (224,844,343.5 m/s).
            // The cap is reached after about 22,927,700 s, roughly 265 days.
            accelerationEnd = (uCruise - u0) / a;
            // In the same example γ goes from 1 to 1.25. That gives c²/a × 0.25, about 2.29e15 m
            // or 0.242 light years.
            accelerationDistance = C * C / a * (gamma(uCruise) - gamma(u0));

            // A trip exactly as long as the acceleration phase takes this branch, and both
            // branches give the same arrival there.
            if (accelerationDistance >= distance)
            {
                // arrives before reaching the cap: γ at arrival is γ0 + a d / c²
                double gammaAtArrival = gamma(u0) + a * distance / (C * C);
                // Inverting γ = √(1 + u²/c²) gives u = c√(γ² − 1). The rest-frame time is then (u
                // − u0)/a, since u grows linearly.
                arrival = (C * Math.Sqrt(gammaAtArrival * gammaAtArrival - 1.0) - u0) / a;
            }
            else
            {
                arrival = accelerationEnd + (distance - accelerationDistance) / speedOf(uCruise);
            }
        }

        /// <summary>
        /// When the start speed is already at or above the cap, accelerationEnd is 0 and every time
        /// falls in the coasting branch.
        /// </summary>
        public double properVelocityAt(double t) => t < accelerationEnd ? u0 + a * t : uCruise;

        public double distanceAt(double t) =>
            t < accelerationEnd
                ? C * C / a * (gamma(u0 + a * t) - gamma(u0))
                : accelerationDistance + speedOf(uCruise) * (t - accelerationEnd);

        public double shipTimeAt(double t) =>
            t < accelerationEnd
                ? C / a * (Math.Asinh((u0 + a * t) / C) - Math.Asinh(u0 / C))
                : C / a * (Math.Asinh(uCruise / C) - Math.Asinh(u0 / C)) + (t - accelerationEnd) / gamma(uCruise);
    }

    // γv, with 1 - β² as (1 - β)(1 + β) so that speeds a hair below c keep their precision
    private static double properVelocity(double speed)
    {
        double beta = speed / C;
        // At c this gives infinity, and above c it gives NaN, so every later result becomes
        // unusable.
        return speed / Math.Sqrt((1.0 - beta) * (1.0 + beta));
    }

    private static double gamma(double properVelocity) => Math.Sqrt(1.0 + properVelocity * properVelocity / (C * C));

    private static double speedOf(double properVelocity) => properVelocity / gamma(properVelocity);
}
