/*
 * Each test drives a machine the way a player's input does. It places a prop with a PlacePropData
 * action, or builds one from the prefab for the preplaced Capstone Node, then calls Interact on
 * one of the prefab's parts and ticks the network manager so the queued action reaches the world.
 * Results are read back from the world's inventory, research data or prop lookups. The world,
 * action manager and network manager are per-test fields that every helper shares, and no action
 * takes effect until a tick.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The parts of a machine's prefab that the player clicks (a slot crafter's slots, the vending machine's buttons and
// slot, a rack's loot, a salvage prop's pieces, the Capstone Node's socket), each sending its input action that the
// single-player network manager applies to the world; and the placement rules that count sockets and boosters. In the
// "PiperMain" collection: the tests set the global PiperMain.p.game.
[Collection("PiperMain")]
public unsafe class MachineTests {
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from an empty world and an
    /// empty action queue.
    /// </summary>
    readonly World world = new World();
    readonly InputActionManager actions = new InputActionManager();
    readonly SingleplayerNetworkManager network = new SingleplayerNetworkManager();

    /// <summary>
    /// Runs before each test and hands the three fields to TestGame.singleplayer, so helpers and
    /// parts act on this world.
    /// </summary>
    public MachineTests() {
        TestGame.singleplayer(world, actions, network);
    }

    void tick(int n = 1) {
        // Each update applies whatever actions are queued; a test needs at least one after
        // Interact before it checks the inventory.
        for (int i = 0; i < n; i++) network.update(world, actions);
    }

    int count(InventoryItemPrototypeId id) => world.data.inventory.getCount(id);

    // The prop placed as a player places it.
    Prop* placed(PropPrototypeId id, Vector3 position) {
        // Placement is only queued here; the single tick applies it.
        actions.add(new PlacePropData { propPrototypeId = id, position = position });
        tick();
        // Looks the prop up by prototype and position, so two props of one prototype placed at one
        // position could not be told apart.
        return new PropNetworkIdentifier { propPrototypeId = id, position = position }.tryGet(world);
    }

    // ...and a view of it from its prefab.
    PropBehaviour place(PropPrototypeId id, Vector3 position) {
        // The prefab path is the enum name, so every prototype tested this way needs a prefab of
        // exactly that name under PropPrefabs.
        var view = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/" + id)).GetComponent<PropBehaviour>();
        // Binds the view to the world's prop, which is where the parts' Interact sends its
        // actions.
        view.propHandle = placed(id, position)->getHandleToSelf();
        // The value is discarded; the getter is evaluated before any part is used.
        _ = view.parts;
        return view;
    }

    // a source of the fluid piped into the prop's first node
    void feed(Prop* prop, FluidPrototypeId fluid) {
        // A single Output point of the given fluid, on a node owned by no prop.
        var output = new System.Collections.Generic.List<ConnectionPointPrototype> { new() { connectionType = ConnectionPointType.Output, staticItemType = fluid } };
        Node* source = world.get(NodeLogic.addNode(world, output, new AllocatorContext()));
        // Connects to point 0 of the prop's node 0, so only props whose first point takes this
        // fluid can be fed this way.
        NodeLogic.connect(world, source->getConnectionPoint(0), world.get(prop->getNode(0))->getConnectionPoint(0));
    }

    [Fact]
    public void aSlotCrafterSlotPaysItsSlotAndTakesTheOutputThatItsFluidCrafts() {
        var fabricator = place(PropPrototypeId.Fabricator, Vector3.zero);
        SlotCrafterSlot slot = fabricator.GetComponentsInChildren<SlotCrafterSlot>().First(s => s.slotIndex == 0);
        // 39 sits one under the price, so this checks the exact boundary before 40 makes the slot
        // usable.
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 39);
        Assert.False(slot.IsInteractable(null)); // a Kit takes 40 Obtainium
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 40);
        slot.Interact(null);
        tick();
        // All 40 are paid when the slot starts its craft.
        Assert.Equal(0, count(InventoryItemPrototypeId.Obtainium));
        feed(fabricator.propHandle.p, FluidPrototypeId.Spark);
        // Leaves the Spark flowing for 18001 updates before the same slot is used again to
        // collect.
        tick(18001);
        slot.Interact(null);
        tick();
        Assert.Equal(1, count(InventoryItemPrototypeId.Kit));
    }

    [Fact]
    public void aVendingMachineSellsWhatItsInsertedObtainiumPaysFor() {
        var machine = place(PropPrototypeId.VendingMachine, Vector3.zero);
        RecipeSelector kit = machine.GetComponentsInChildren<RecipeSelector>().First(b => b.recipe == InventoryItemPrototypeId.Kit);
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 70);
        // The slot takes the whole stack of 70, not just one purchase's worth.
        machine.GetComponentInChildren<StackInputSlot>().Interact(null);
        tick();
        Assert.Equal(0, count(InventoryItemPrototypeId.Obtainium));
        kit.Interact(null); // 40 of the 70
        tick();
        Assert.Equal(1, count(InventoryItemPrototypeId.Kit));
        Assert.False(kit.IsInteractable(null)); // 30 left
    }

    [Fact]
    public void aLootPartTakesItsRacksLootWhichTheTickPutsBack() {
        var box = place(PropPrototypeId.RefreshableBox, Vector3.zero); // built empty
        var loot = box.GetComponentInChildren<RemovablePart>(true);
        // Two updates past 13 respawn periods, matching the 13 Obtainium expected at the end.
        tick(Constants.respawnTicksPerScrap * 13 + 2);
        loot.Interact(null);
        loot.Interact(null); // taken by the first
        tick();
        // Both Interacts were queued before one tick, yet only one take of 13 is credited.
        Assert.Equal(13, count(InventoryItemPrototypeId.Obtainium));
    }

    [Fact]
    public void aLockerGivesItsPartsOneByOneAndGoesWithTheLast() {
        var locker = place(PropPrototypeId.CollectableLocker, Vector3.zero);
        var parts = locker.GetComponentsInChildren<CollectablePart>();
        // One clickable part per entry in the constant map for this prop.
        Assert.Equal(Constants.multiPartCollectableMap[PropPrototypeId.CollectableLocker].Length, parts.Length);
        foreach (var part in parts) {
            // The locker must still exist before every part, including the last.
            Assert.True(world.tryGet(locker.propHandle) != null);
            part.Interact(null);
            tick();
        }
        // 40 in all across the locker's parts.
        Assert.Equal(5 + 5 + 3 * 10, count(InventoryItemPrototypeId.Obtainium));
        // Taking the last part removes the prop itself.
        Assert.True(world.tryGet(locker.propHandle) == null);
    }

    [Fact]
    public void socketsBesideAnAreaSourceFillItsCapacityAndTheSourceNotItself() {
        Prop* source = placed(PropPrototypeId.AreaFluidSourceAether, Vector3.zero);
        placed(PropPrototypeId.AreaFluidSocketAether, new Vector3(2, 0, 0));
        placed(PropPrototypeId.AreaFluidSocketAether, new Vector3(-2, 0, 0));
        // Each socket at x = ±2 counts once, giving 2; the source placed at the origin does not
        // count toward its own occupancy.
        Assert.Equal(2, PropLogic.GetAreaFluidSourceOccupancy(world, source->getHandleToSelf()));
    }

    [Fact]
    public void aFedColdBoosterInAFridgeZoneRaisesItsCapacity() {
        Prop* zone = placed(PropPrototypeId.FridgeZone, Vector3.zero);
        zone->data.fridgeZone.halfExtents = new Vector3(2, 2, 2); // as SystemSync sets it from the zone's bounds
        // At (1, 0, 1) the booster lies inside the ±2 half extents, and its Endo feed takes effect
        // on the next tick.
        feed(placed(PropPrototypeId.ColdBooster, new Vector3(1, 0, 1)), FluidPrototypeId.Endo);
        tick();
        // The expected value is 2 plus the cold booster bonus.
        Assert.Equal(2 + Constants.fridgeZoneColdBoosterCapacityBonus, PropLogic.GetFridgeZoneCapacity(world, zone->getHandleToSelf()));
    }

    [Fact]
    public void theCapstoneNodesUpgradeTakesALatticeAndUnlocksPipeVision() {
        var node = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/CapstoneNode")).GetComponent<PropBehaviour>();
        // The Capstone Node is not placed by an action; it is converted into the world as a
        // preplaced prop, and its handle is set on the view by hand.
        node.propHandle = SystemSync.convertPreplacedProp(world, node, new AllocatorContext())->getHandleToSelf();
        UpgradeAddPart socket = (UpgradeAddPart)node.parts.Find(p => p is UpgradeAddPart);
        socket.Interact(null);
        tick();
        // The first Interact, with no Lattice held, changes nothing.
        Assert.False(world.data.researchData.getUnlocked(ResearchId.PipeVision)); // no Lattice
        world.data.inventory.setCount(InventoryItemPrototypeId.Lattice, 1);
        socket.Interact(null);
        tick();
        Assert.True(world.data.researchData.getUnlocked(ResearchId.PipeVision));
        Assert.Equal(0, count(InventoryItemPrototypeId.Lattice));
        // Destroys the prefab instance so the node's view does not outlive this test.
        UnityEngine.Object.DestroyImmediate(node.gameObject);
    }
}
