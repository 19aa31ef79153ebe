using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// RelativisticVoyage against the closed forms of constant proper acceleration a from rest:
// x = c²/a (√(1+(at/c)²) - 1), v = at / √(1+(at/c)²), τ = c/a asinh(at/c).
public class VoyageTests {
    const double c = 299_792_458.0;
    /// <summary>
    /// A year of 365.25 days: 365.25 × 86 400 = 31 557 600 s.
    /// </summary>
    const double year = 31_557_600.0;
    static readonly double g = RelativisticVoyage.GravityToMs2(1);
    static readonly double thousandLightYears = RelativisticVoyage.LightYearsToMetres(1000);
    // the cap ShipVoyage uses once the ship is corrupted: a hair below c, never reached here
    const double nearlyC = 299_792_457.70020753;

    /// <summary>
    /// The tolerance is relative, 1e-9 of the expected value; an expected 0 passes only on exact
    /// equality.
    /// </summary>
    static void close(double expected, double actual) =>
        Assert.True(Math.Abs(expected - actual) <= 1e-9 * Math.Abs(expected), "expected " + expected + ", got " + actual);

    [Fact]
    public void accelerationFollowsTheClosedFormsAndStaysBelowLight() {
        double t = 50 * year;
        // The dimensionless at/c, so that γ = √(1 + at²).
        double at = g * t / c;

        // The cap nearlyC lies above any speed reached in 50 years, so the whole run is pure
        // acceleration.
        double speed = RelativisticVoyage.GetSpeedAtTime(thousandLightYears, 0, g, nearlyC, t).SpeedMs;
        Assert.True(speed < c);
        close(g * t / Math.Sqrt(1 + at * at), speed);
        close(c * c / g * (Math.Sqrt(1 + at * at) - 1), RelativisticVoyage.GetDistanceAtTime(thousandLightYears, 0, g, nearlyC, t));
        close(c / g * Math.Asinh(at), RelativisticVoyage.GetShipTimeAtTime(thousandLightYears, 0, g, nearlyC, t));
    }

    [Fact]
    public void arrivalBeforeTheCapSolvesTheDistance() {
        // Solving x = c²/a (γ - 1) for γ at x = 1000 ly gives γ = 1 + a·x/c²; then t = c/a √(γ² -
        // 1) and τ = c/a acosh γ.
        double gammaAtArrival = 1 + g * thousandLightYears / (c * c);

        var result = RelativisticVoyage.Calculate(thousandLightYears, 0, g, nearlyC);

        close(c / g * Math.Sqrt(gammaAtArrival * gammaAtArrival - 1), result.TimeUntilArrival);
        close(c / g * Math.Acosh(gammaAtArrival), result.ShipElapsedTime);
    }

    [Fact]
    public void theShipCoastsAtTheCapUntilArrival() {
        double cap = c / 2;
        // At v = c/2, γ = 1/√(1 - 0.25) = 1/√0.75 ≈ 1.1547.
        double gammaAtCap = 1 / Math.Sqrt(0.75);
        // γ·v/c = at/c at the cap, so the time to reach it is t = c/a · γ · 0.5.
        double accelerationTime = c / g * gammaAtCap * 0.5;
        double accelerationDistance = c * c / g * (gammaAtCap - 1);
        double coastTime = (thousandLightYears - accelerationDistance) / cap;

        var result = RelativisticVoyage.Calculate(thousandLightYears, 0, g, cap);

        close(accelerationTime + coastTime, result.TimeUntilArrival);
        close(c / g * Math.Asinh(gammaAtCap * 0.5) + coastTime / gammaAtCap, result.ShipElapsedTime);
        // Twice the arrival time still reads the full distance: the distance doesn't go past the
        // target.
        close(thousandLightYears, RelativisticVoyage.GetDistanceAtTime(thousandLightYears, 0, g, cap, 2 * result.TimeUntilArrival));
    }
}

// PipeSyncer mirrors each pipe near the player with a PipeBody, and frees it when the pipe goes; PropSyncer each prop
// with a copy of its prefab. Needs the PipeBody and PipeSpline prefabs in src/Resources. In the "PiperMain" collection:
// it sets the global PiperMain.p.game.
[Collection("PiperMain")]
public unsafe class PipeSyncerTests : IDisposable {
    readonly World world = new World();
    readonly AllocatorContext ctx = new AllocatorContext();

    public PipeSyncerTests() {
        PiperGame game = TestGame.game();
        game.world = world;
        game.liveListObject = new GameObject("LiveList");
        game.freeListObject = new GameObject("FreeList");
        // a player standing at the origin, not woken (it has no camera here)
        var player = new GameObject("player");
        player.SetActive(false);
        game.playerObject = player.AddComponent<FirstPersonController>();
        // ??= keeps a fluid prototype instance already set by another test.
        FluidPrototypes.instance ??= new FluidPrototypes();
    }

    public void Dispose() {
        // DestroyImmediate, because without a running frame loop a deferred Destroy would never
        // happen. The next test's constructor makes a fresh player.
        UnityEngine.Object.DestroyImmediate(PiperMain.p.game.playerObject.gameObject);
        PiperMain.p.game.playerObject = null;
    }

    // a prop with one node of one point, at position
    ConnectionPointHandle point(Vector3 position, ConnectionPointType type) {
        PropHandle handle = world.props.allocate(ctx);
        Prop* p = world.get(handle);
        p->position = position;
        var points = new List<ConnectionPointPrototype> { new ConnectionPointPrototype { connectionType = type } };
        NodeHandle nodeHandle = NodeLogic.addNode(world, points, ctx);
        world.get(nodeHandle)->owner = handle;
        p->addNode(nodeHandle);
        return world.get(nodeHandle)->getConnectionPoint(0);
    }

    [Fact]
    public void aPipeHasABodyUntilItIsDisconnected() {
        ConnectionPointHandle output = point(new Vector3(0, 0, 0), ConnectionPointType.Output);
        ConnectionPointHandle input = point(new Vector3(4, 0, 0), ConnectionPointType.Input);
        NodeLogic.connect(world, output, input);
        var syncer = new PipeSyncer(world);

        syncer.sync(true);
        // Looked up with the ends in the other order: a pair is the same pipe from either end.
        PipeBody body = syncer.tryGet(new ConnectionPair(world, input, output));
        Assert.NotNull(body);
        Assert.Equal(new ConnectionPair(world, output, input), body.connection);
        Assert.True(body.gameObject.activeSelf);

        NodeLogic.disconnect(world, output);
        syncer.sync(false);
        Assert.Null(syncer.tryGet(new ConnectionPair(world, output, input)));
        // The freed body is deactivated rather than destroyed, so the same object can still be
        // checked.
        Assert.False(body.gameObject.activeSelf);
    }

    // A Crimper turned a quarter where it stands (as a move there does) keeps one view, turned with it.
    [Fact]
    public void aPropTurnedInPlaceKeepsOneView() {
        // setupProp reads the Crimper's prototype, which has to be set up first.
        SystemInit.init();
        Prop* crimper = world.get(world.props.allocate(ctx));
        crimper->prototypeId = PropPrototypeId.Crimper;
        crimper->position = new Vector3(2, 0, 0);
        PropLogic.setupProp(world, crimper, ctx);
        var syncer = new PropSyncer(world);
        syncer.sync(true);

        crimper->eulerRotation = new Vector3(0, 90, 0);
        syncer.sync(false);
        // Assert.Single fails if the turn left a second view behind beside the first.
        PropBehaviour view = Assert.Single(syncer.liveObjects.Values);
        Assert.Equal(90f, view.transform.eulerAngles.y, 3);
    }
}
