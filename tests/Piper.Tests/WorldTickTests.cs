/*
 * Builds a World in memory, puts props on it with nodes of connection points, pipes prop-less
 * producers into those points, then runs world.update a set number of times and checks the state
 * the ticks leave behind. xUnit makes a new instance for each test, so each test starts from an
 * empty World and its own AllocatorContext. The helpers set only the prop fields named in their
 * arguments and never run setupProp, so each test sets by hand the data fields its prop's logic
 * reads. Setup always happens before tick, and each check names the exact tick a change appears
 * on.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// World's own rules that src/Tests.cs doesn't cover: handles, save and load, and what one tick (world.update) does.
// In the "PiperMain" collection: the tests set the global PiperMain.p.game.world, so they mustn't run beside others that do.
[Collection("PiperMain")]
public unsafe class WorldTickTests {
    readonly World world = new World();
    /// <summary>
    /// Passed to every allocate and addNode so all handles in one test come from the same context.
    /// </summary>
    readonly AllocatorContext ctx = new AllocatorContext();

    /// <summary>
    /// The save test points this global at another world while that world ticks, and back again, so
    /// the global must name whichever world is being updated.
    /// </summary>
    public WorldTickTests() {
        TestGame.game().world = world;
    }

    /// <summary>
    /// Makes one connection point per tuple, in the order given, so the first tuple becomes
    /// connection point 0.
    /// </summary>
    static List<ConnectionPointPrototype> points(params (ConnectionPointType type, FluidPrototypeId fluid)[] ps) {
        var list = new List<ConnectionPointPrototype>();
        foreach (var p in ps) list.Add(new ConnectionPointPrototype { connectionType = p.type, staticItemType = p.fluid });
        return list;
    }

    /// <summary>
    /// Each list in nodes becomes one node, and indexInOwner is set to its position so that
    /// p-&gt;getNode(i) and the node's own index agree.
    /// </summary>
    Prop* prop(PropPrototypeId id, Vector3 position, params List<ConnectionPointPrototype>[] nodes) {
        PropHandle handle = world.props.allocate(ctx);
        Prop* p = world.get(handle);
        p->prototypeId = id;
        p->position = position;
        for (int i = 0; i < nodes.Length; i++) {
            NodeHandle nodeHandle = NodeLogic.addNode(world, nodes[i], ctx);
            world.get(nodeHandle)->owner = handle;
            world.get(nodeHandle)->indexInOwner = i;
            p->addNode(nodeHandle);
        }
        return p;
    }

    // a prop-less producer of the fluid, piped into the prop's node's first point
    void feed(Prop* p, int node, FluidPrototypeId fluid) {
        // The source node has no owner and one Output point of the fluid; only the prop node's
        // first point gets fed.
        Node* source = world.get(NodeLogic.addNode(world, points((ConnectionPointType.Output, fluid)), ctx));
        NodeLogic.connect(world, source->getConnectionPoint(0), world.get(p->getNode(node))->getConnectionPoint(0));
    }

    /// <summary>
    /// Each update advances world.data.currentTick by one, so tick(n) on a new world leaves the
    /// clock at n.
    /// </summary>
    void tick(int n) {
        for (int i = 0; i < n; i++) world.update();
    }

    [Fact]
    public void staleHandlesDontResolve() {
        PropHandle first = world.props.allocate(ctx);
        world.free(first);
        PropHandle second = world.props.allocate(ctx);
        // Freeing and allocating again reuses the same slot index.
        Assert.Equal(first.real.v, second.real.v);
        // The old handle no longer resolves, and it differs from the new one, so a handle carries
        // more than its slot index.
        Assert.True(world.tryGet(first) == null);
        Assert.True(world.tryGet(second) != null);
        Assert.True(first != second);
        Assert.False(second == null);
        // The Null handle compares equal to null and resolves to null instead of throwing.
        Assert.True(PropHandle.Null == null);
        Assert.True(world.tryGet(PropHandle.Null) == null);
    }

    [Fact]
    public void connectionPairIsOnePipeFromEitherEnd() {
        Node* a = world.get(NodeLogic.addNode(world, points((ConnectionPointType.Output, FluidPrototypeId.Spark)), ctx));
        Node* b = world.get(NodeLogic.addNode(world, points((ConnectionPointType.Input, FluidPrototypeId.Spark)), ctx));
        NodeLogic.connect(world, a->getConnectionPoint(0), b->getConnectionPoint(0));
        tick(1);
        // Built from the input end first, yet the pair puts the output end in a and equals the
        // pair built the other way round.
        var fromInput = new ConnectionPair(world, b->getConnectionPoint(0), a->getConnectionPoint(0));
        Assert.Equal(a->getConnectionPoint(0), fromInput.a);
        Assert.Equal(new ConnectionPair(world, a->getConnectionPoint(0), b->getConnectionPoint(0)), fromInput);
        Assert.Contains(fromInput, world.directedConnections);
    }

    [Fact]
    public void tickAdvancesTheClock() {
        // Three ticks give 3, so a new world's clock starts at 0.
        tick(3);
        Assert.Equal(3ul, world.data.currentTick);
    }

    [Fact]
    public void saveAndLoadGiveBackTheSameWorld() {
        // Touches a prop, its upgrade, a pipe, the inventory, research, goals, sector access and
        // players, so that a single round trip covers each part of the save.
        Prop* consolidator = prop(PropPrototypeId.Consolidator, new Vector3(1, 2, 3), points((ConnectionPointType.Input, FluidPrototypeId.FixFoam)));
        consolidator->data.itemMaker.maxStored = 100;
        // ulong.MaxValue means "not scheduled"; the first fed tick replaces it, as
        // consolidatorMakesObtainiumWhileFed shows.
        consolidator->data.itemMaker.nextMakeTick = ulong.MaxValue;
        consolidator->setUpgraded(0, true);
        feed(consolidator, 0, FluidPrototypeId.FixFoam);
        PropHandle handle = consolidator->getHandleToSelf();
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 123);
        world.data.researchData.setUnlocked(ResearchId.Keysmith, true);
        world.data.researchNodesBuilt.setNodeBuilt(ResearchId.Keysmith, true);
        world.data.goalData.substratesClaimed = 2;
        world.setSectorAccessLevel(SectorId.Storage, 3);
        // A name with a non-ASCII letter checks that strings keep all their characters through
        // save and load.
        world.data.players.set(1, new PlayerData(new NetUid(System.Guid.NewGuid()), "Zoë", null));
        tick(10);

        byte[] saved = world.save();
        // The version and the tick can be read from the bytes without loading a world.
        Assert.True(World.TryReadSaveVersion(saved, out int version, out ulong savedTick));
        Assert.Equal(5, version);
        Assert.Equal(10ul, savedTick);

        var loaded = new World();
        loaded.load(saved, false);
        // Saving the loaded world gives the same bytes, so load keeps everything save writes.
        Assert.Equal(saved, loaded.save());
        Prop* again = loaded.get(handle);
        Assert.Equal(PropPrototypeId.Consolidator, again->prototypeId);
        Assert.Equal(new Vec3f(1, 2, 3), again->position);
        Assert.True(again->getUpgraded(0));
        // The node is still satisfied, because it was fed during the ten ticks before saving.
        Assert.True(loaded.get(again->getNode(0))->satisfied);
        Assert.True(loaded.get(loaded.get(again->getNode(0))->getConnectionPoint(0))->connectedTo != null);
        Assert.Equal(123, loaded.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        Assert.True(loaded.data.researchData.getUnlocked(ResearchId.Keysmith));
        Assert.True(loaded.data.researchNodesBuilt.getNodeBuilt(ResearchId.Keysmith));
        Assert.Equal(2, loaded.data.goalData.substratesClaimed);
        Assert.Equal(3, loaded.getSectorAccessLevel(SectorId.Storage));
        Assert.Equal("Zoë", loaded.data.players.get(1).getName());

        // and both go on alike
        PiperMain.p.game.world = loaded;
        // Both worlds tick 2000 more times and must still save to the same bytes, so a loaded
        // world ticks exactly like the one it was saved from.
        for (int i = 0; i < 2000; i++) loaded.update();
        // The global is set back before the first world ticks.
        PiperMain.p.game.world = world;
        tick(2000);
        Assert.Equal(world.save(), loaded.save());
    }

    [Fact]
    public void loadRefusesOtherBytes() {
        // Three bytes are too few to hold a version and a tick.
        Assert.False(World.TryReadSaveVersion(new byte[] { 1, 2, 3 }, out _, out _));
        // A zeroed 16-byte buffer makes load throw instead of giving back a world.
        Assert.ThrowsAny<System.Exception>(() => world.load(new byte[16], false));
    }

    [Fact]
    public void consolidatorMakesObtainiumWhileFed() {
        Prop* consolidator = prop(PropPrototypeId.Consolidator, Vector3.zero, points((ConnectionPointType.Input, FluidPrototypeId.FixFoam)));
        consolidator->data.itemMaker.maxStored = 100;
        consolidator->data.itemMaker.nextMakeTick = ulong.MaxValue;
        feed(consolidator, 0, FluidPrototypeId.FixFoam);
        // one satisfied node: (1800 / 1 * 0.8) ticks per item, scheduled on the first tick
        tick(1440);
        // The first tick schedules the item for 1440 ticks later, so after tick 1440 nothing is
        // stored yet and tick 1441 makes it.
        Assert.Equal(0, consolidator->data.itemMaker.storedCount);
        tick(1);
        Assert.Equal(1, consolidator->data.itemMaker.storedCount);
        // Counts the satisfied nodes used to set the rate; here that is the single fed node.
        Assert.Equal(1, consolidator->data.itemMaker.connectionCount);
        // Collecting moves the stored item into the world inventory as Obtainium.
        PropLogic.tryCollectItems(world, consolidator);
        Assert.Equal(1, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
    }

    [Fact]
    public void fedSlotCrafterCraftsItsRecipeIntoThePaidSlot() {
        Prop* fabricator = prop(PropPrototypeId.Fabricator, Vector3.zero, points((ConnectionPointType.Input, FluidPrototypeId.Spark)));
        fabricator->data.slotCrafter.recipe = -1; // as setupProp leaves a slot crafter: on its first recipe
        fabricator->data.slotCrafter.nextMakeTick = ulong.MaxValue;
        // Sets recipe 0 before the slot is paid for.
        PropLogic.trySetSlotCrafterRecipe(world, fabricator, 0);
        feed(fabricator, 0, FluidPrototypeId.Spark);
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 40);
        PropLogic.trySlotCrafterSlotInteract(world, fabricator, 0); // a Kit costs 40 Obtainium
        // The interaction takes the 40 Obtainium at once.
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        tick(18000);
        // The craft is not done after 18000 ticks; the next tick finishes it.
        Assert.False(fabricator->data.slotCrafter.getOutput(0));
        tick(1);
        // A second interaction on the finished slot hands the Kit to the inventory.
        PropLogic.trySlotCrafterSlotInteract(world, fabricator, 0);
        Assert.Equal(1, world.data.inventory.getCount(InventoryItemPrototypeId.Kit));
    }

    [Fact]
    public void unfedConsolidatorIdles() {
        Prop* consolidator = prop(PropPrototypeId.Consolidator, Vector3.zero, points((ConnectionPointType.Input, FluidPrototypeId.FixFoam)));
        consolidator->data.itemMaker.maxStored = 100;
        consolidator->data.itemMaker.nextMakeTick = ulong.MaxValue;
        tick(5000);
        Assert.Equal(0, consolidator->data.itemMaker.storedCount);
        // With no satisfied node, nothing gets scheduled and the marker stays in place.
        Assert.Equal(ulong.MaxValue, consolidator->data.itemMaker.nextMakeTick);
    }

    [Fact]
    public void decryptersRaiseTheirAccessServersSector() {
        Prop* server = prop(PropPrototypeId.AccessServer, Vector3.zero);
        // The server has no nodes; the decrypter is a separate prop two units away.
        server->data.accessServer.sector = SectorId.Maintenance;
        server->data.accessServer.nextLevelUpTick = ulong.MaxValue;
        server->setUpgraded(0, true);
        Prop* decrypter = prop(PropPrototypeId.Decrypter, new Vector3(2, 0, 0), points((ConnectionPointType.Input, FluidPrototypeId.Mash)));
        feed(decrypter, 0, FluidPrototypeId.Mash);
        // Mash is worth 400 effort, past level 0's cap: the shortest cycle, UNPACKER_CYCLE_LENGTH_MIN ticks
        tick(Constants.UNPACKER_CYCLE_LENGTH_MIN);
        Assert.Equal(0, world.getSectorAccessLevel(SectorId.Maintenance));
        // When the cycle ends, the server has recorded the decrypter's 400 effort but not yet
        // raised the level; the raise comes one tick later.
        Assert.Equal(400, server->data.accessServer.lastEffort);
        tick(1);
        Assert.Equal(1, world.getSectorAccessLevel(SectorId.Maintenance));
    }

    [Fact]
    public void accessServerWithoutDecryptersHalts() {
        Prop* server = prop(PropPrototypeId.AccessServer, Vector3.zero);
        server->data.accessServer.sector = SectorId.Maintenance;
        server->data.accessServer.nextLevelUpTick = ulong.MaxValue;
        server->setUpgraded(0, true);
        tick(100);
        // With no decrypter, the server never schedules a level-up and reports itself halted.
        Assert.Equal(ulong.MaxValue, server->data.accessServer.nextLevelUpTick);
        Assert.True(PropLogic.IsAccessServerHalted(world, server));
    }

    [Fact]
    public void fedResearchNodeUnlocksItsResearch() {
        Prop* node = prop(PropPrototypeId.ResearchNode, Vector3.zero, points((ConnectionPointType.Input, FluidPrototypeId.Spark)));
        node->data.researchNode.researchId = ResearchId.LightPlacement;
        feed(node, 0, FluidPrototypeId.Spark);
        tick(5);
        // Feeding alone unlocks nothing; upgrade slot 0 must be set too.
        Assert.False(world.data.researchData.getUnlocked(ResearchId.LightPlacement)); // no Substrate yet
        node->setUpgraded(0, true);
        tick(1);
        // Once slot 0 is set, the research unlocks on the very next tick.
        Assert.True(world.data.researchData.getUnlocked(ResearchId.LightPlacement));
    }

    [Fact]
    public void takenSalvageComesBack() {
        Prop* rack = prop(PropPrototypeId.ToolRack, Vector3.zero);
        rack->data.refreshable.maxAmount = 1;
        rack->data.refreshable.amountPerPull = 2;
        rack->data.refreshable.givenItem = InventoryItemPrototypeId.Obtainium;
        rack->data.refreshable.nextRefreshTick = ulong.MaxValue;
        // The first tick schedules the refresh amountPerPull * respawnTicksPerScrap ticks ahead;
        // for example, with respawnTicksPerScrap of R, slot 0 is still unset after 2R ticks and
        // flips on tick 2R + 1.
        tick(1 + 2 * Constants.respawnTicksPerScrap - 1);
        Assert.False(rack->data.refreshable.getCollected(0));
        tick(1);
        Assert.True(rack->data.refreshable.getCollected(0));
        // maxAmount is 1, so once that slot is set no further refresh is scheduled.
        Assert.Equal(ulong.MaxValue, rack->data.refreshable.nextRefreshTick);
    }

    [Fact]
    public void unpackerOpensCratesIntoOutlets() {
        Prop* platform = prop(PropPrototypeId.UnpackerPlatform, Vector3.zero);
        // Upgrade slot 3 is what unpoweredUnpackerDoesNothing leaves out, and there nothing
        // happens.
        platform->setUpgraded(3, true);
        Prop* crate = prop(PropPrototypeId.StackableCrate, new Vector3(0, 0.5f, 0));
        crate->data.stackable.stackSize = 2;
        crate->data.stackable.maxStackSize = 5;
        Prop* outlet = prop(PropPrototypeId.UnpackerOutlet, new Vector3(5, 0, 0));
        outlet->data.unpackerOutlet.maxStored = 2;
        tick(1);
        // On the first tick the platform takes one crate from the stack of 2 and stores
        // RESOURCES_PER_CRATE.
        Assert.True(platform->data.unpackerPlatform.cycleRunning);
        Assert.Equal(Constants.RESOURCES_PER_CRATE, platform->data.unpackerPlatform.resourcesStored);
        Assert.Equal(1, crate->data.stackable.stackSize);
        Assert.Equal(Constants.UNPACKER_CYCLE_LENGTH_MAX, platform->data.unpackerPlatform.lastCycleLength); // no boosters
        tick(Constants.UNPACKER_CYCLE_LENGTH_MAX);
        // After one full cycle the single outlet holds its maxStored of 2, and exactly 2 were
        // taken from the platform.
        Assert.Equal(2, outlet->data.unpackerOutlet.currentStored);
        Assert.Equal(Constants.RESOURCES_PER_CRATE - 2, platform->data.unpackerPlatform.resourcesStored);
        Assert.False(platform->data.unpackerPlatform.cycleRunning);
        // The cycle has stopped, and the platform reports idleNoOutlet now that its only outlet is
        // full.
        Assert.True(platform->data.unpackerPlatform.idleNoOutlet);
    }

    [Fact]
    public void unpoweredUnpackerDoesNothing() {
        Prop* platform = prop(PropPrototypeId.UnpackerPlatform, Vector3.zero);
        Prop* crate = prop(PropPrototypeId.StackableCrate, Vector3.zero);
        crate->data.stackable.stackSize = 1;
        prop(PropPrototypeId.UnpackerOutlet, new Vector3(5, 0, 0))->data.unpackerOutlet.maxStored = 2;
        tick(10);
        // Without upgrade slot 3, ten ticks neither store resources nor take a crate.
        Assert.Equal(0, platform->data.unpackerPlatform.resourcesStored);
        Assert.Equal(1, crate->data.stackable.stackSize);
    }

    [Fact]
    public void overclockersBuildSubstrate() {
        world.data.goalData.substratesClaimed = 1; // the second substrate: 10..45 effort, 36000..120 s
        prop(PropPrototypeId.SubstrateMaker, Vector3.zero);
        Prop* sink = prop(PropPrototypeId.EndGoalSink, new Vector3(3, 0, 0), points((ConnectionPointType.Input, FluidPrototypeId.Matter)));
        // While the sink is unfed, a second of ticks produces no points.
        tick(60);
        Assert.Equal(0f, world.data.goalData.researchPointsProduced);
        feed(sink, 0, FluidPrototypeId.Matter);
        // Matter gives 20 effort: 1000 points per lerp(36000, 120, 10/35) / 60 minutes, about 2.33 a second
        tick(600);
        // The range brackets the roughly 23.3 points expected from 600 ticks at the rate in the
        // comment above.
        Assert.InRange(world.data.goalData.researchPointsProduced, 23.0f, 23.6f);
        world.data.goalData.researchPointsProduced = 999.99f;
        tick(60);
        // Points stop at exactly 1000, and reaching 1000 makes one substrate available.
        Assert.Equal(1000f, world.data.goalData.researchPointsProduced);
        Assert.Equal(1, PropLogic.getAvailableSubstrates(world));
    }

    [Fact]
    public void lifeSupportRunsDownOnlyWithALifeSupport() {
        double start = world.data.goalData.lifeSupportPointsRemaining;
        tick(60);
        // Without a LifeSupport prop the points stay unchanged.
        Assert.Equal(start, world.data.goalData.lifeSupportPointsRemaining);
        prop(PropPrototypeId.LifeSupport, Vector3.zero);
        tick(60);
        // With one LifeSupport prop, 60 ticks use up about one point.
        Assert.InRange(start - world.data.goalData.lifeSupportPointsRemaining, 0.99, 1.01);
    }

    [Fact]
    public void cheatsOpenEverything() {
        Assert.False(world.data.researchData.getUnlocked(ResearchId.PipeVision));
        // A new world starts with Base unlocked and PipeVision locked.
        Assert.True(world.data.researchData.getUnlocked(ResearchId.Base));
        world.data.goalData.debugTechCheat = true;
        world.data.goalData.debugAccessCheat = true;
        tick(1);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.PipeVision));
        // Both cheats take effect within one tick: all research unlocks, and Drives gets access
        // level 7.
        Assert.Equal(7, world.getSectorAccessLevel(SectorId.Drives));
    }
}
