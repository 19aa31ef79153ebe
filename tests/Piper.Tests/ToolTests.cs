using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The tools that the keys, the prefabs' and the level's triggers lead to, as a player reaches them: a lamp taken back
// through the simulation, and the rest through the start with an input script, each screen's text read in turn (looks
// are mouse units, two degrees each; the level's rows stand where its chunks put them). In the "PiperMain" collection:
// the tests set the global PiperMain.p.game, and the start loads the prototypes.
[Collection("PiperMain")]
public unsafe class ToolTests {
    static readonly string[] newGame = { "wait 5", "click newGame", "wait 10", "key Space", "wait 30" };
    /// <summary>
    /// F1 opens the menu for the click and F1 again closes it before the next steps.
    /// </summary>
    static readonly string[] giveItems = { "key F1", "wait 2", "click Give Items", "wait 2", "key F1", "wait 3" };
    static readonly string[] unlockAll = { "key F1", "wait 2", "click unlockTechs", "wait 2", "key F1", "wait 5" };
    // from the spawn to (3, 0, -1), facing the placement trigger (a Crimper); its placer puts one at (3, 0, 0.6)
    static readonly string[] placeCrimper = { "hold W 93", "wait 94", "hold D 20", "wait 21", "mouse 0", "wait 3",
        "look 0 -22.5", "wait 3", "mouse 0", "wait 5" };

    // The screens the run printed, in order, each its text.
    static string[] play(params string[][] parts) {
        // "quit" is appended so the run ends after the last step of the script.
        var (code, output, _) = StartTests.start("", parts.SelectMany(p => p).Append("quit").ToArray());
        Assert.True(code == 0, output);
        // Each "screen" step prints a "--- screen" marker. Skip(1) drops what came before the
        // first one, so s[i] is the text of the i-th screen step.
        return output.Split("--- screen").Skip(1).ToArray();
    }

    [Fact]
    public void disintegratingALampRemovesItAndRefundsItsKit() {
        var world = new World();
        var actions = new InputActionManager();
        var network = new SingleplayerNetworkManager();
        TestGame.singleplayer(world, actions, network);
        // The identifier is just the prototype and position, so it finds the lamp the action
        // places, and nothing once the lamp is gone.
        var at = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.PlaceableLamp, position = new Vector3(1, 0, 1) };
        // Exactly the one Kit the placement costs: 0 afterwards, and 1 again once disintegrating
        // refunds it.
        world.data.inventory.setCount(InventoryItemPrototypeId.Kit, 1);
        actions.add(new PlacePropWithCostData { propPrototypeId = PropPrototypeId.PlaceableLamp, position = new Vector3(1, 0, 1) });
        // Queued actions change the world only when the network manager applies them here.
        network.update(world, actions);
        Assert.True(at.tryGet(world) != null);
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.Kit));

        actions.add(new DisintegrateData { prop = new PropNetworkIdentifier(at.tryGet(world)) });
        network.update(world, actions);
        Assert.True(at.tryGet(world) == null);
        Assert.Equal(1, world.data.inventory.getCount(InventoryItemPrototypeId.Kit));
    }

    // X before its research leaves the super tool as it is (as V does before pipe vision's); once unlocked it toggles.
    [Fact]
    public void aModeKeyWaitsForItsResearchThenToggles() {
        // s[0] and s[1] come before unlockAll; s[2] and s[3] come after it, from two X presses
        // (on, then off again).
        string[] s = play(newGame, new[] { "key X", "wait 3", "screen", "key V", "wait 3", "screen" }, unlockAll,
            new[] { "key X", "wait 3", "screen", "key X", "wait 3", "screen" });
        Assert.Contains("Super interaction mode", s[0]);
        Assert.Contains("Super interaction mode", s[1]);
        Assert.Contains("Disintegrator mode", s[2]);
        Assert.Contains("Super interaction mode", s[3]);
    }

    // P: a platform started on the floor, placed 4 m on, refused in the air 30 m on, extended from its end and deleted.
    [Fact]
    public void thePlatformToolPlacesExtendsAndDeletesPlatforms() {
        string[] s = play(newGame, unlockAll, new[] { "key P", "wait 3", "look 0 -22.5", "wait 3", "screen", "mouse 0",
            "wait 3", "look 0 15", "wait 3", "screen", "mouse 0", "wait 5", "look 0 6", "wait 3", "screen", "mouse 1",
            "wait 3", "look 0 -5.1", "wait 3", "screen", "mouse 0", "wait 3", "look 10 -3.4", "wait 3", "mouse 0", "wait 5",
            "mouse 1", "wait 3", "screen", "mouse 1", "wait 5", "screen" });
        Assert.Contains("LMB: start platform", s[0]);
        Assert.Contains("LMB: place platform", s[1]);
        Assert.Contains("Segment too long", s[2]);
        Assert.Contains("LMB: extend platform", s[3]);
        Assert.Contains("RMB: delete platform", s[4]); // the new end, under the cursor
        Assert.Contains("LMB: start platform", s[5]); // gone: the floor again
    }

    // A pipe started at a Crimper placed in Storage, carried 165 m east: its start's view is dropped past 150 m.
    [Fact]
    public void aPipeInHandOutlivesItsStartsView() {
        string[] s = play(newGame, giveItems, new[] { "hold W 93", "wait 94", "hold D 20", "wait 21", "mouse 0", "wait 3",
            "hold S 93", "wait 94", "hold A 887", "wait 888", "look 0 -22.5", "wait 3", "mouse 0", "wait 5", "mouse 1", "wait 3",
            "look -8.701 2.843", "wait 3", "mouse 0", "wait 3", "look 8.7 0", "wait 2", "hold D 1100", "wait 1101", "screen" });
        // Both in one screen: the pipe is still in hand after its start's view has been dropped.
        Assert.Contains("Pipe manipulation mode", s[0]);
        Assert.Contains("Pipe segment too long", s[0]);
    }

    // From outside a fridge zone the crosshair reaches the floor inside it, and the zone's body shows its tooltip.
    [Fact]
    public void aPropIsPlacedIntoAFridgeZoneFromOutside() {
        string[] s = play(newGame, giveItems, new[] { "hold W 93", "wait 94", "hold D 20", "wait 21", "mouse 0", "wait 3",
            "hold W 14", "wait 15", "hold A 170", "wait 171", "look 90 0", "look 0 -15.95", "wait 3", "screen", "mouse 0",
            "wait 5", "screen", "mouse 1", "wait 3", "hold A 17", "wait 18", "look 16.1 7.8", "wait 60", "screen" });
        Assert.DoesNotContain("Can't place here", s[0]);
        Assert.Contains("Have 9000", s[1]);
        Assert.Contains("Fridge Zone", s[2]);
    }

    // A built prop's copy trigger starts its placer, and its remove button (held) takes it back with a refund.
    [Fact]
    public void aBuiltPropIsCopiedAndRemovedWithItsButtons() {
        string[] s = play(newGame, giveItems, placeCrimper, new[] { "mouse 1", "wait 3", "look -4.280 13.654", "wait 3",
            "screen", "mouse 0", "wait 3", "look -25.72 -13.655", "wait 3", "mouse 0", "wait 5", "mouse 1", "wait 3",
            "look 35.5 11.38", "wait 3", "screen", "holdmouse 1 100", "wait 105", "screen" });
        Assert.Contains("Copy", s[0]);
        // Against s[2]: the held remove puts one Kit back, 8999 to 9000.
        Assert.Contains("8999\nKit", s[1]);
        Assert.Contains("Remove", s[1]);
        Assert.Contains("9000\nKit", s[2]);
    }

    // A placed Crimper's grab zone picks it up; a tool switch (X and back) drops the move, and the Crimper is picked up
    // again and put down 20 degrees to the right, so its old place is empty.
    [Fact]
    public void aPlacedCrimperIsMovedAndAToolSwitchDropsTheMove() {
        string[] s = play(newGame, giveItems, unlockAll, placeCrimper, new[] { "mouse 1", "wait 3", "look -0.28 13.654",
            "wait 2", "mouse 0", "wait 3", "look 10 0", "wait 3", "screen", "key X", "wait 3", "key X", "wait 3",
            "look -10 0", "wait 3", "screen", "mouse 0", "wait 3", "look 10 0", "wait 3", "mouse 0", "wait 5", "look -10 0",
            "wait 3", "screen" });
        Assert.Contains("Cancel placement", s[0]);
        Assert.Contains("Move (Crimper)", s[1]);
        // Once the Crimper has been moved 20 degrees right, looking back at its old place offers
        // no move.
        Assert.DoesNotContain("Move (Crimper)", s[2]);
    }

    // The placement trigger's remove mode takes back the Crimper placed before; the snap trigger's mode places a point.
    [Fact]
    public void theRemoveAndSnapPointTriggersSwitchToTheirModes() {
        string[] s = play(newGame, giveItems, placeCrimper, new[] { "mouse 1", "wait 3", "look 0 22.5", "hold A 60",
            "wait 61", "wait 2", "mouse 0", "wait 3", "look 0 -17.45", "hold D 60", "wait 61", "wait 3", "screen",
            "holdmouse 0 100", "wait 104", "screen", "mouse 1", "wait 3", "look 0 17.45", "hold A 40", "wait 43", "mouse 0",
            "wait 3", "look 0 20", "wait 3", "screen", "look 0 -42.5", "wait 3", "mouse 0", "wait 3", "look 10 0", "wait 3",
            "mouse 0", "wait 3", "look -5 -5", "wait 3", "screen" });
        Assert.Contains("Remove Crimper", s[0]);
        // One Kit more after the held remove takes the Crimper back.
        Assert.Contains("9001\nKit", s[1]);
        Assert.Contains("Can't place here", s[2]); // looking up
        Assert.Contains("Place 1 snap points", s[3]);
    }

    // A rack from the workshop (upgraded first), a connected rack from its far end, and the first re-placed from its
    // near end, after a point too close to its other end.
    [Fact]
    public void aRackIsExtendedAndRePlacedFromItsEnds() {
        string[] s = play(newGame, giveItems, new[] { "hold W 133", "wait 134", "hold D 467", "wait 468", "hold W 12",
            "wait 13", "look -45 0", "look 0 -17.010", "wait 3", "holdmouse 0 150", "wait 161", "look 12.137 4.129",
            "wait 3", "mouse 0", "wait 3", "look 122.865 -9.62", "wait 3", "mouse 0", "wait 3", "look 0 12.5", "wait 3",
            "mouse 0", "wait 5", "mouse 1", "wait 3", "look 0 2.613", "wait 3", "screen", "mouse 0", "wait 3",
            "look -15.6 -11.39", "wait 3", "mouse 0", "wait 3", "look 9.4 10.5", "wait 3", "screen", "mouse 0", "wait 10",
            "mouse 1", "wait 3", "look 6.2 0.89", "look 0 -12.74", "wait 3", "screen", "mouse 0", "wait 3", "look 0 9.725",
            "wait 3", "screen", "look 0 -15.675", "wait 3", "mouse 0", "wait 10", "screen" });
        Assert.Contains("Place connected rack", s[0]);
        Assert.Contains("Place + 6 of 6 pipes", s[1]);
        Assert.Contains("Re-place from other end", s[2]);
        Assert.Contains("Too short", s[3]);
        Assert.Contains("8941\nObtainium", s[4]);
    }

    // Core: the floating platform's panel wants Keysmith, then locks it (no unlocked platform left to offer); walking
    // off the floor's edge falls into the kill zone, which wakes the player at the spawn.
    [Fact]
    public void thePlatformPanelLocksAfterKeysmithAndAFallRespawns() {
        string[] s = play(newGame, new[] { "hold W 133", "wait 134", "hold D 717", "wait 718", "look 90 0", "wait 2",
            "hold W 17", "wait 21", "screen" }, unlockAll, new[] { "screen", "mouse 0", "wait 5", "screen", "look 90 0",
            "wait 2", "hold W 140", "wait 341", "screen" });
        Assert.Contains("Requires research Keysmith", s[0]);
        Assert.Contains("Activate", s[1]);
        // No "Activate" once the panel has locked.
        Assert.DoesNotContain("Activate", s[2]);
        Assert.Contains("Wake Up", s[3]);
    }

    // The ladder's foot sends the player up onto its ledge, and its top back down.
    [Fact]
    public void aLadderTakesThePlayerUpAndDown() {
        string[] s = play(newGame, new[] { "hold W 93", "wait 94", "hold D 67", "wait 70", "screen", "mouse 0", "wait 5",
            "look 90 -28.902", "wait 3", "screen" });
        Assert.Contains("Climb Up", s[0]);
        Assert.Contains("Climb Down", s[1]);
    }
}
