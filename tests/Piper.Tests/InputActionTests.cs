/*
 * Drives a World through queued input actions and checks what each tick leaves behind. A test
 * queues actions on the InputActionManager, and tick hands the world and that queue to the
 * single-player network manager's update. The test then finds props the way an identifier from
 * another machine would, by prototype and exact position, or counts them by scanning the prop
 * slabs. The constructor wires this instance's world, queue and manager into the shared game and
 * sets the local player id. Since xUnit builds a new instance per test, each test starts from an
 * empty world, while the PiperMain.p globals stay shared across the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Input actions applied to a world through the single-player network manager, the identifiers that name props across
// machines, save and load, and replays. In the "PiperMain" collection: the tests set the global PiperMain.p.game.
[Collection("PiperMain")]
public unsafe class InputActionTests {
    /// <summary>
    /// Fixed, so that a test can compare it with the id the first tick records for player slot 0.
    /// </summary>
    static readonly NetUid me = new NetUid(Guid.Parse("0e0f4a9c-51a4-4d0a-9a59-5d6c7e1b2a01"));
    readonly World world = new World();
    readonly InputActionManager actions = new InputActionManager();
    readonly SingleplayerNetworkManager network = new SingleplayerNetworkManager();

    /// <summary>
    /// The ids and player index that actions carry depend on this setup. The PiperMain.p state it
    /// writes is shared by every test in the PiperMain collection, which is why those tests don't
    /// run in parallel.
    /// </summary>
    public InputActionTests() {
        TestGame.singleplayer(world, actions, network);
        PiperMain.p.settings.playerId = me;
    }

    /// <summary>
    /// One game step: update applies what is queued in actions to world. The queue is expected to
    /// be empty afterwards.
    /// </summary>
    void tick() => network.update(world, actions);

    /// <summary>
    /// The currency that pipes, racks and slices charge. A fresh World holds none unless a test
    /// sets it.
    /// </summary>
    int obtainium => world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);

    /// <summary>
    /// Lookups match exactly, not by nearest prop. A position off by 0.001 on z, or a different
    /// prototype at the same spot, gives null.
    /// </summary>
    Prop* propAt(World w, PropPrototypeId id, Vector3 position) =>
        new PropNetworkIdentifier { propPrototypeId = id, position = position }.tryGet(w);

    /// <summary>
    /// Scans every slot up to slabs.size and skips slots whose header isn't allocated. A deleted
    /// prop therefore drops out of the count even though its slot remains.
    /// </summary>
    int count(PropPrototypeId id) {
        int n = 0;
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (p->slabHeader.allocated && p->prototypeId == id) n++;
        }
        return n;
    }

    [Fact]
    public void structsKeepTheirWireSizes() {
        // Pins the byte sizes of these unmanaged structs, so any change to their fields or layout
        // fails this test first.
        Assert.Equal(80, sizeof(InputAction));
        Assert.Equal(108, sizeof(PlayerData));
        Assert.Equal(44, sizeof(BasicPlayerData));
        Assert.Equal(1328, sizeof(ClientToServerPacket));
    }

    [Fact]
    public void aQueuedActionChangesTheWorldOnTheNextTick() {
        // add only queues the action. The world is unchanged until tick. After the tick, the prop
        // belongs to player index 0 and the queue is empty.
        actions.add(new PlacePropData { propPrototypeId = PropPrototypeId.Platform, position = new Vector3(1, 2, 3) });
        Assert.True(propAt(world, PropPrototypeId.Platform, new Vector3(1, 2, 3)) == null);
        tick();
        Prop* prop = propAt(world, PropPrototypeId.Platform, new Vector3(1, 2, 3));
        Assert.True(prop != null);
        Assert.Equal(0, prop->slabHeader.playerIndex);
        Assert.Empty(actions.myInputActions);
        Assert.Equal(me, world.data.players.get(0).id);
    }

    [Fact]
    public void payloadsBecomeTheActionsThatServeThem() {
        var id = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.VendingMachine, position = new Vector3(1, 0, 0) };
        // Some payloads travel as another action or are read through another member of the data
        // union. An insert into a maker has type CollectMakerOutput and is read through
        // collectMakerOutput. Placing with an item is read through placePropWithCost.
        InputAction super = new SlotCrafterSuperSlotInteractionData { prop = id };
        Assert.Equal(InputActionType.SlotCrafterSuperSlotInteraction, super.type);
        Assert.Equal(id.position, super.data.slotCrafterSlotInteraction.prop.position);
        InputAction insert = new InsertMakerInputData { prop = id };
        Assert.Equal(InputActionType.CollectMakerOutput, insert.type);
        Assert.Equal(id.propPrototypeId, insert.data.collectMakerOutput.prop.propPrototypeId);
        InputAction usingItem = new PlacePropUsingItemData { propPrototypeId = PropPrototypeId.Platform };
        Assert.Equal(PropPrototypeId.Platform, usingItem.data.placePropWithCost.propPrototypeId);

        // Sequence numbers start at 1 and rise by one for each add, in queue order. From an empty
        // inventory, one tick of these two actions leaves exactly 1 obtainium.
        actions.add(new RequestFishData());
        actions.add(new CollectSubstrateData());
        Assert.Equal(1, actions.myInputActions[0].v.sequenceNumber);
        Assert.Equal(2, actions.myInputActions[1].v.sequenceNumber);
        Assert.Equal(InputActionType.CollectSubstrate, actions.myInputActions[1].v.type);
        tick();
        Assert.Equal(1, obtainium);
    }

    [Fact]
    public void identifiersFindWhatTheyNameUntilItGoes() {
        actions.add(new PlacePropData { propPrototypeId = PropPrototypeId.IntermediatePipeSphere, position = new Vector3(0, 1, 0) });
        tick();
        Prop* sphere = propAt(world, PropPrototypeId.IntermediatePipeSphere, new Vector3(0, 1, 0));
        // An identifier built from a live prop resolves back to the same pointer.
        Assert.True(new PropNetworkIdentifier(sphere).tryGet(world) == sphere);
        Assert.True(propAt(world, PropPrototypeId.IntermediatePipeSphere, new Vector3(0, 1, 0.001f)) == null);
        Assert.True(propAt(world, PropPrototypeId.Platform, new Vector3(0, 1, 0)) == null);

        // Takes connection point 1 of the sphere's first node. Its identifier records index 1 and
        // finds the point until the sphere is deleted; after that, it gives null.
        ConnectionPoint* point = world.get(world.get(sphere->getNode(0))->getConnectionPoint(1));
        var pointId = new ConnectionPointNetworkIdentifier(world, point);
        Assert.Equal(1, pointId.connectionIndex);
        Assert.True(pointId.tryGet(world) == point);

        actions.add(new DeletePropData { prop = new PropNetworkIdentifier(sphere) });
        tick();
        Assert.True(pointId.tryGet(world) == null);
        Assert.True(propAt(world, PropPrototypeId.IntermediatePipeSphere, new Vector3(0, 1, 0)) == null);
    }

    [Fact]
    public void openingADoorThatNeedsNoItemTakesNone() {
        // Built before the door exists. It names the door only by prototype and position, so it
        // resolves once the first tick has placed it.
        var door = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.DoorSingleGlass, position = new Vector3(4, 0, 0) };
        actions.add(new PlacePropData { propPrototypeId = door.propPrototypeId, position = door.position });
        tick();
        actions.add(new OpenDoorData { prop = door });
        tick();
        Assert.True(door.tryGet(world)->data.door.doorOpen);
        // The door takes no item, so the inventory's None slot must still read 0 after opening.
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.None));
    }

    [Fact]
    public void aConnectorRackSpansItsTwoPoints() {
        // A six-unit rack from z = 0 to z = 3 leaves 70 of the 100 given, so the placement cost
        // 30.
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 100);
        actions.add(new PlaceTwoPointPropData { propPrototypeId = PropPrototypeId.ConnectorRackNormal, count = 6, position = new Vector3(0, 0, 0), farPosition = new Vector3(0, 0, 3) });
        tick();
        Prop* rack = propAt(world, PropPrototypeId.ConnectorRackNormal, Vector3.zero);
        Assert.True(rack != null);
        Assert.Equal(6, rack->data.connectorRack.activeCount);
        Assert.Equal(70, obtainium);
    }

    [Fact]
    public void anUpgradePartThatNoBehaviourShowsStaysThroughItsHold() {
        actions.add(new PlacePropData { propPrototypeId = PropPrototypeId.SourceMulti, position = new Vector3(6, 0, 0) });
        tick();
        var view = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/SourceMulti")).GetComponent<PropBehaviour>();
        // Points the prefab's view at the prop the tick placed, so the part reads real prop data
        // when its visuals are updated by hand below.
        view.propHandle = propAt(world, PropPrototypeId.SourceMulti, new Vector3(6, 0, 0))->getHandleToSelf();
        UpgradeAddPart part = view.parts.Find(p => p is UpgradeAddPart) as UpgradeAddPart;
        part.UpdateVisuals(); // as FingerInteraction does on each frame of the hold
        Assert.True(part.gameObject.activeSelf);
        UnityEngine.Object.DestroyImmediate(view.gameObject);
    }

    [Fact]
    public void aFridgeZoneHoldsWhatStandsOnItsFloor() {
        var zone = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/FridgeZone")).GetComponent<PropBehaviour>();
        zone.transform.position = new Vector3(10, 0, 10);
        // Turns the prefab instance into a world prop. The GameObject is destroyed right away, so
        // the zone test uses only the prop data.
        Prop* prop = SystemSync.convertPreplacedProp(world, zone, new AllocatorContext());
        UnityEngine.Object.DestroyImmediate(zone.gameObject);
        Assert.True(PropLogic.FridgeZoneContainsPoint(prop, new Vector3(11, -0.0001f, 11))); // a floor hit, just under 0
    }

    [Fact]
    public void aBuildSlotSetInAPrefabUsesThePlacerItsPropNeeds() {
        // Covers every prop prefab stored as JSON under the test output's Resources folder. A slot
        // whose prop has an entry in Constants.propPlacementSettings must use distance-based
        // placing, and a slot whose prop has no entry must not.
        foreach (string file in Directory.GetFiles(Path.Join(AppContext.BaseDirectory, "Resources", "PropPrefabs"), "*.json")) {
            var prefab = Resources.Load<GameObject>("PropPrefabs/" + Path.GetFileNameWithoutExtension(file));
            foreach (var slot in prefab.GetComponentsInChildren<HologramPlacementModeTrigger>(true))
                if (slot.whatToPlace != PropPrototypeId.None) // set in the data, not by SetWhatToPlace
                    Assert.True(Constants.propPlacementSettings.ContainsKey(slot.whatToPlace) == slot.useDistanceBased, file);
        }
    }

    [Fact]
    public void placingAPipeMakesItsEndsAndChargesItsLength() {
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 10);
        // A pipe from (0,0,0) to (3,0,4) is 5 long (3-4-5), so it charges 5 of the 10. addPipe
        // returns the identifier of the far, free end.
        ConnectionPointNetworkIdentifier end = actions.addPipe(new Vector3(0, 0, 0), new Vector3(3, 0, 4));
        tick();
        Assert.Equal(5, obtainium);
        ConnectionPoint* free = end.tryGet(world);
        Assert.True(free != null && world.tryGet(free->connectedTo) == null);
        // Connection point 0 of the free end's owner joins back to a point whose owner's owner
        // sits at the start position. The two ends are linked through the pipe.
        ConnectionPoint* joined = world.get(world.get(free->owner)->getConnectionPoint(0));
        ConnectionPoint* start = world.tryGet(joined->connectedTo);
        Assert.True(start != null);
        Assert.True(world.get(world.get(start->owner)->owner)->position == new Vector3(0, 0, 0));

        actions.addPipe(new Vector3(10, 0, 0), new Vector3(20, 0, 0)); // costs 10, more than is left
        tick();
        // An unaffordable pipe is neither charged nor built. Obtainium stays at 5, and only the
        // first pipe's two spheres exist.
        Assert.Equal(5, obtainium);
        Assert.Equal(2, count(PropPrototypeId.IntermediatePipeSphere));
    }

    [Fact]
    public void deletingAPipeRunRemovesEveryPipeAndSphereOfItWithRefund() {
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 100);
        var start = PipeTargetNetworkIdentifier.FromPosition(new Vector3(0, 0, 0), PipeType.Small);
        // A start, two bends and an end give four spheres. The legs are 2 + 2 + 2 = 6 long,
        // matching 100 - 94.
        actions.addMultiplePipes(start, new List<Vector3> { new Vector3(2, 0, 0), new Vector3(2, 0, 2) }, new Vector3(4, 0, 2));
        tick();
        Assert.Equal(4, count(PropPrototypeId.IntermediatePipeSphere));
        Assert.Equal(94, obtainium);
        Prop* last = propAt(world, PropPrototypeId.IntermediatePipeSphere, new Vector3(4, 0, 2));
        // The pipe type chosen at the start carries through to the last point of the run.
        Assert.Equal(PipeType.Small, world.get(world.get(last->getNode(0))->getConnectionPoint(1))->pipeType);

        Prop* middle = propAt(world, PropPrototypeId.IntermediatePipeSphere, new Vector3(2, 0, 0));
        // Deleting through any one point removes the whole run, all four spheres, and refunds the
        // 6 back to 100.
        actions.addDeletePipeRun(world, world.get(world.get(middle->getNode(0))->getConnectionPoint(1)));
        tick();
        Assert.Equal(0, count(PropPrototypeId.IntermediatePipeSphere));
        Assert.Equal(100, obtainium);
    }

    [Fact]
    public void slicingAPipeCapsBothPieces() {
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 20);
        // A pipe 10 long leaves 10 of the 20.
        actions.addPipe(new Vector3(0, 0, 0), new Vector3(10, 0, 0));
        tick();
        Prop* a = propAt(world, PropPrototypeId.IntermediatePipeSphere, new Vector3(0, 0, 0));
        // Point 0 of the start sphere's first node. After the slice, its connectedTo leads to a
        // new cap whose sphere lies before the cut at x = 5. The one pipe becomes two, with two
        // end spheres each.
        ConnectionPoint* point = world.get(world.get(a->getNode(0))->getConnectionPoint(0));
        actions.addSlicePipe(world, point, new Vector3(5, 0, 0));
        tick();
        Assert.Equal(4, count(PropPrototypeId.IntermediatePipeSphere));
        ConnectionPoint* cap = world.tryGet(point->connectedTo);
        Assert.True(cap != null && world.get(world.get(cap->owner)->owner)->position.x < 5);
        Assert.Equal(10, obtainium); // the pieces cost ceil(4.9) each, as the whole did
    }

    [Fact]
    public void placingAPlatformLinksItsEndsAndDeletingOneCollectsTheOther() {
        // Returns the identifier of the far end. The first end is grounded and the second is not,
        // and after the tick the two are linked as next and previous.
        var end = actions.addPlacePlatform(new PlatformPointNetworkIdentifier(new Vector3(0, 0, 0), true),
                                           new PlatformPointNetworkIdentifier(new Vector3(5, 0, 0), false));
        tick();
        Prop* first = propAt(world, PropPrototypeId.Platform, new Vector3(0, 0, 0));
        Prop* second = end.u.platform.tryGet(world);
        Assert.True(first != null && second != null);
        Assert.True(first->data.platform.next == second->getHandleToSelf());
        Assert.True(second->data.platform.previous == first->getHandleToSelf());
        Assert.True(first->data.platform.grounded && !second->data.platform.grounded);
        Assert.True(end.getPosition(world) == new Vector3(5, 0, 0));
        Assert.True(PlatformPointNetworkIdentifier.INVALID.isInvalid() && !end.isInvalid());

        // Deleting the second platform removes the first too, so the count falls to 0. The end
        // identifier then yields Utils.INVALID_VECTOR3 instead of a position.
        actions.add(new DeletePlatformData { platform = new PropNetworkIdentifier(second) });
        tick();
        Assert.Equal(0, count(PropPrototypeId.Platform));
        Assert.True(end.getPosition(world) == Utils.INVALID_VECTOR3);
    }

    [Fact]
    public void respawnMovesThePlayerWhoseActionItIs() {
        var other = new NetUid(Guid.NewGuid());
        // Slot 3 holds another player, so the move can only be right if it follows the action's
        // player index rather than the local player in slot 0.
        world.data.players.set(3, new PlayerData(other, "other", null));
        InputAction respawn = new RespawnData { respawnPosition = new Vector3(1, 2, 3), respawnRotation = new Vector3(0, 90, 0), wasted = true };
        respawn.allocatorData.playerIndex = 3; // as a client's action reaches the server
        // Pushed straight onto the queue with index 3 set by hand, not through add. wasted = true
        // takes humansWasted from 0 to 1.
        actions.myInputActions.Add(new BoxStruct<InputAction>(respawn));
        tick();
        Assert.True(world.data.players.get(3).position == new Vector3(1, 2, 3));
        Assert.Equal(1ul, world.data.humansWasted);
    }

    [Fact]
    public void afterALoadNewPropsDontRepeatThisPlayersGenerations() {
        var saved = new World();
        var ctx = new AllocatorContext();
        // The saved world's props come from a context whose nextPropId starts at 1, and slot 0 of
        // that world is the local player.
        ctx.data.nextPropId = 1;
        for (int i = 0; i < 3; i++) saved.props.allocate(ctx); // this player's props up to generation 3
        saved.data.players.set(0, new PlayerData(me, "me", null));
        tick();
        world.load(saved.save(), false);
        actions.add(new PlacePropData { propPrototypeId = PropPrototypeId.Platform, position = new Vector3(0, 5, 0) });
        tick();
        // Expected to be 4, one past the highest generation saved for this player. Props placed
        // after the load don't reuse a saved generation.
        Assert.Equal(4u, propAt(world, PropPrototypeId.Platform, new Vector3(0, 5, 0))->slabHeader.perPlayerGeneration);
    }

    [Fact]
    public void aRecordedGameReplaysToTheSameWorld() {
        // A fresh HOME, so that the replays folder below holds only the file this recorder writes
        // and GetFiles(...)[0] is this test's replay.
        string home = Directory.CreateTempSubdirectory("piper-replay").FullName;
        Directory.CreateDirectory(Path.Join(home, "Documents")); // Constants.profileFolder: under the documents folder
        Environment.SetEnvironmentVariable("HOME", home);
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 20);
        PiperMain.p.game.replayRecorder = new ReplayRecorder(world);
        actions.addPipe(new Vector3(0, 0, 0), new Vector3(0, 3, 0));
        tick();
        actions.add(new PlacePropData { propPrototypeId = PropPrototypeId.Platform, position = new Vector3(2, 0, 0) });
        tick();
        tick();
        // Recording stops after three ticks: the pipe, the platform, and one with nothing queued.
        PiperMain.p.game.replayRecorder.Dispose();
        PiperMain.p.game.replayRecorder = null;
        byte[] recorded = world.save();

        var replayed = new World();
        PiperMain.p.game.world = replayed;
        var player = new SingleplayerNetworkManager();
        PiperMain.p.game.networkManager = player;
        player.startPlayingReplay(Directory.GetFiles(Constants.replaysFolder)[0]);
        var replayActions = new InputActionManager();
        // Three playback updates with an empty action queue must rebuild the recorded world byte
        // for byte. A fourth update finds the replay spent, and playback ends.
        for (int i = 0; i < 3; i++) player.update(replayed, replayActions);
        Assert.Equal(recorded, replayed.save());
        player.update(replayed, replayActions);
        Assert.False(player.isPlayingReplay());
    }
}
