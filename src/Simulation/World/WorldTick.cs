using System;
using UnityEngine;

// One tick of the world (World.update, 60 a second): the clock, pipe flow (NodeLogic), PropLogic's caches, and every
// machine that runs on its own: item makers, slot crafters, unpacker platforms, access servers, research nodes,
// respawning salvage, implant reclaimers, substrate and life support, and whether the Substrate Maker has been found.
// The rules themselves (scheduling, unpacker search and effort) stay in PropLogic.
public static unsafe class WorldTick {
    public static void update(World world) {
        ref WorldData data = ref world.data;
        // Advanced first, so every machine this tick sees the new tick.
        data.currentTick++;
        // Mirrors the cheat flag each tick, so toggling it takes effect on the next tick.
        data.researchData.allUnlocked = data.goalData.debugTechCheat;

        world.recalculateDerived();

        // Walks every slab slot; unallocated slots are skipped.
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            switch (prop->prototypeId) {
                case PropPrototypeId.Consolidator: updateConsolidator(world, prop); break;
                case PropPrototypeId.Sublimator: updateSublimator(world, prop); break;
                case PropPrototypeId.UnpackerPlatform: updateUnpackerPlatform(world, prop); break;
                case PropPrototypeId.AccessServer: updateAccessServer(world, prop); break;
                case PropPrototypeId.ResearchNode: updateResearchNode(world, prop); break;
                case PropPrototypeId.ImplantReclaimer: updateImplantReclaimer(world, prop); break;
                case PropPrototypeId.SubstrateMaker: updateSubstrateMakerVisited(world, prop); break;
                case PropPrototypeId.ToolRack:
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.OxyRack:
                case PropPrototypeId.LootablePanel:
                case PropPrototypeId.CanisterRack:
                case PropPrototypeId.RefreshableBox:
                case PropPrototypeId.RefreshableTank:
                    updateRefreshable(world, prop);
                    break;
                case PropPrototypeId.Fabricator:
                case PropPrototypeId.Keysmith:
                case PropPrototypeId.SocketStation:
                case PropPrototypeId.Recycler:
                case PropPrototypeId.TankDrainer:
                case PropPrototypeId.Compressor:
                case PropPrototypeId.Splicer:
                case PropPrototypeId.Crimper:
                case PropPrototypeId.Collector:
                    updateSlotCrafter(world, prop);
                    break;
            }
        }

        updateGoals(world);
        // Cleared only after all props have run, so every access server and unpacker sees a change
        // made on this tick.
        data.decrypterDirty = false;
        data.unpackerDirty = false;
    }

    static int satisfiedNodeCount(World world, Prop* prop) {
        int count = 0;
        for (int n = 0; n < prop->nodeCount; n++) if (world.get(prop->getNode(n))->satisfied) count++;
        return count;
    }

    // Consolidator: one Obtainium per cycle into its store; the cycle shortens with every satisfied node.
    static void updateConsolidator(World world, Prop* prop) {
        ref ItemMakerExtraData maker = ref prop->data.itemMaker;
        int count = satisfiedNodeCount(world, prop);
        bool full = maker.storedCount >= maker.maxStored;
        // Reschedules on a change in satisfied nodes, and whenever the store is full, passing 0 in
        // that case.
        if (count != maker.connectionCount || full) {
            maker.connectionCount = count;
            PropLogic.scheduleConsolidator(world, prop, full ? 0 : count);
        } else if (maker.nextMakeTick == ulong.MaxValue && count > 0) {
            PropLogic.scheduleConsolidator(world, prop, count);
        }
        // A nextMakeTick left at ulong.MaxValue never fires.
        if (world.data.currentTick >= maker.nextMakeTick) {
            maker.storedCount++;
            // Passes 0 once this item fills the store.
            PropLogic.scheduleConsolidator(world, prop, maker.storedCount >= maker.maxStored ? 0 : count);
        }
    }

    // Sublimator: one Slate per cycle into its store while its node is satisfied.
    static void updateSublimator(World world, Prop* prop) {
        ref ItemMakerExtraData maker = ref prop->data.itemMaker;
        // 1 only while node 0 is satisfied and the store has room; a sublimator with no nodes
        // gives 0.
        int count = prop->nodeCount > 0 && world.get(prop->getNode(0))->satisfied && maker.storedCount < maker.maxStored ? 1 : 0;
        if (count != maker.connectionCount) {
            maker.connectionCount = count;
            PropLogic.scheduleSublimator(world, prop, count);
        } else if (maker.nextMakeTick == ulong.MaxValue && count > 0) {
            PropLogic.scheduleSublimator(world, prop, count);
        }
        if (world.data.currentTick >= maker.nextMakeTick) {
            maker.storedCount++;
            // Updated here so the next tick's comparison doesn't reschedule a second time.
            maker.connectionCount = maker.storedCount < maker.maxStored ? 1 : 0;
            PropLogic.scheduleSublimator(world, prop, maker.connectionCount);
        }
    }

    // Slot crafter: while its nodes are satisfied, crafts the first slot holding paid input and no output; the input
    // is used up and the slot's output waits for the player. Unsatisfied, it stops and starts the craft over later.
    static void updateSlotCrafter(World world, Prop* prop) {
        ref SlotCrafterExtraData crafter = ref prop->data.slotCrafter;
        // A prototype with no recipe list, or a recipe index out of range, does nothing.
        if (!Constants.slotCrafterRecipes.TryGetValue(prop->prototypeId, out var recipes)) return;
        if (crafter.recipe < 0 || crafter.recipe >= recipes.Count) return;
        SlotCrafterRecipe recipe = recipes[crafter.recipe];
        if (!PropLogic.slotCrafterNodesSatisfied(world, prop)) {
            crafter.nextMakeTick = ulong.MaxValue;
            return;
        }
        // When a slot is pending, a craft is scheduled and the tick returns, so no craft finishes
        // on the tick it starts.
        if (crafter.nextMakeTick == ulong.MaxValue) {
            int pending = firstPendingSlot(ref crafter);
            // A craft takes at least 1 tick even if the craft time is 0 or less.
            if (pending >= 0) crafter.nextMakeTick = world.data.currentTick + (ulong)Math.Max(1, PropLogic.getSlotCrafterCraftTime(world, prop, recipe));
            return;
        }
        if (world.data.currentTick < crafter.nextMakeTick) return;
        // The slot is chosen when the craft completes, not when it was scheduled.
        int slot = PropLogic.getActiveSlotCrafterSlot(prop);
        // Cleared before the slot check, so with no active slot the crafter is idle and the branch
        // above picks it up next tick.
        crafter.nextMakeTick = ulong.MaxValue;
        if (slot < 0) return;
        crafter.setInput(slot, false);
        crafter.setOutput(slot, true);
        // Chains the next pending slot straight away instead of waiting a tick.
        if (firstPendingSlot(ref crafter) >= 0) {
            crafter.nextMakeTick = world.data.currentTick + (ulong)Math.Max(1, PropLogic.getSlotCrafterCraftTime(world, prop, recipe));
        }
    }

    static int firstPendingSlot(ref SlotCrafterExtraData crafter) {
        for (int i = 0; i < crafter.slotCount; i++) {
            if (crafter.getInput(i) && !crafter.getOutput(i)) return i;
        }
        return -1;
    }

    // Unpacker platform (once its Activation Core, slot 3, is in): opens a crate from the platform into its buffer,
    // then each cycle hands out 5 resources (+5, +10 with the distribution boosters) as Clusters into free outlets in
    // range. Boosters' effort shortens the cycle. Idle, it looks again every UNPACKER_RECHECK_CYCLE_LENGTH ticks.
    static void updateUnpackerPlatform(World world, Prop* prop) {
        ref UnpackerPlatformExtraData platform = ref prop->data.unpackerPlatform;
        ulong now = world.data.currentTick;
        if (!prop->getUpgraded(3)) {
            platform.cycleRunning = false;
            return;
        }
        // Also due when no cycle is running and unpackers changed this tick, so new crates or
        // outlets are noticed at once.
        bool due = now >= platform.nextUnpackTick || (!platform.cycleRunning && world.data.unpackerDirty);
        if (!due) return;

        if (platform.cycleRunning) {
            platform.cycleRunning = false;
            // 5 base, +5 for slot 1 and +10 for slot 2: with both, 20, but never more than is
            // stored.
            int toHandOut = Math.Min(platform.resourcesStored,
                5 + (prop->getUpgraded(1) ? 5 : 0) + (prop->getUpgraded(2) ? 10 : 0));
            while (toHandOut > 0) {
                Prop* outlet = PropLogic.findAvailableOutlet(world, prop);
                // Stops when no outlet has room; the rest stays stored for the next cycle.
                if (outlet == null) break;
                int put = Math.Min(toHandOut, outlet->data.unpackerOutlet.maxStored - outlet->data.unpackerOutlet.currentStored);
                outlet->data.unpackerOutlet.currentStored += put;
                platform.resourcesStored -= put;
                toHandOut -= put;
            }
        }

        // Opens a crate only once the buffer is empty. A stack loses one crate, and the last one
        // is deleted.
        if (platform.resourcesStored <= 0) {
            platform.resourcesStored = 0;
            Prop* crate = PropLogic.findCrateInBounds(world, prop);
            if (crate != null) {
                platform.resourcesStored = Constants.RESOURCES_PER_CRATE;
                if (crate->data.stackable.stackSize > 1) crate->data.stackable.stackSize--;
                else PropLogic.deleteProp(world, crate);
            }
        }
        platform.idleNoCrates = platform.resourcesStored <= 0;
        platform.idleNoOutlet = PropLogic.findAvailableOutlet(world, prop) == null;
        // A cycle runs only with both resources and a free outlet; otherwise it rechecks after
        // UNPACKER_RECHECK_CYCLE_LENGTH ticks.
        if (!platform.idleNoCrates && !platform.idleNoOutlet) {
            platform.lastEffort = PropLogic.calculateBoosterEffort(world, prop);
            platform.lastCycleLength = PropLogic.calculateUnpackerCycleLength(platform.lastEffort);
            platform.nextUnpackTick = now + (ulong)platform.lastCycleLength;
            platform.cycleRunning = true;
        } else {
            platform.nextUnpackTick = now + (ulong)Constants.UNPACKER_RECHECK_CYCLE_LENGTH;
        }
    }

    // Access server (upgraded): the decrypters routed to it raise its sector's access level one step per cycle.
    // The cycle's length follows the effort (re-checked every ACCESS_SERVER_RECHECK_TICKS, or at once when decrypters
    // change); below the level's minimum effort it halts and the cycle starts over.
    static void updateAccessServer(World world, Prop* prop) {
        ref AccessServerExtraData server = ref prop->data.accessServer;
        ulong now = world.data.currentTick;
        SectorId sector = server.sector;
        // A server with no sector counts as max level, so it never schedules.
        int level = sector == SectorId.None ? 7 : world.getSectorAccessLevel(sector);
        if (level >= 7 || !prop->getUpgraded(0)) {
            server.nextLevelUpTick = ulong.MaxValue;
            return;
        }
        // The level-up is applied before effort is looked at. The return leaves the server idle,
        // and the next tick schedules the next level.
        if (server.nextLevelUpTick != ulong.MaxValue && now >= server.nextLevelUpTick) {
            world.setSectorAccessLevel(sector, level + 1);
            server.nextLevelUpTick = ulong.MaxValue;
            world.data.dirty = true;
            return;
        }
        bool idle = server.nextLevelUpTick == ulong.MaxValue;
        // Idle servers recompute every tick; running ones only on recheck ticks or when decrypters
        // changed.
        if (!idle && !world.data.decrypterDirty && now % (ulong)Constants.ACCESS_SERVER_RECHECK_TICKS != 0) return;

        int effort = PropLogic.calculateDecrypterEffort(world, prop);
        int cycleLength = PropLogic.calculateAccessServerCycleLength(Constants.accessServerLevelConfigs[(int)sector][level], effort);
        server.lastEffort = effort;
        // A negative length means the effort is below the level's minimum, so the cycle is
        // dropped.
        if (cycleLength < 0) {
            server.nextLevelUpTick = ulong.MaxValue;
            return;
        }
        // A fresh cycle, or one with no previous length to scale from.
        if (idle || server.lastCycleLength <= 0) {
            server.nextLevelUpTick = now + (ulong)cycleLength;
        } else if (cycleLength != server.lastCycleLength) {
            // keep the progress made: the remaining share of the cycle carries over to the new length
            double remaining = (double)(server.nextLevelUpTick - Math.Min(now, server.nextLevelUpTick)) / server.lastCycleLength;
            // Example: lastCycleLength 600 with 150 ticks left gives 0.25; a new length of 400
            // leaves 100 ticks.
            server.nextLevelUpTick = now + (ulong)Math.Ceiling(remaining * cycleLength);
        }
        server.lastCycleLength = cycleLength;
    }

    // A research node unlocks its research once its Substrate is in and its inputs are all fed.
    static void updateResearchNode(World world, Prop* prop) {
        ResearchId id = prop->data.researchNode.researchId;
        // Unlocks at most once: research already unlocked, or None, is skipped.
        if (id == ResearchId.None || world.data.researchData.getUnlocked(id)) return;
        if (prop->nodeCount == 0 || !PropLogic.researchNodeSatisfied(prop)) return;
        world.data.researchData.setUnlocked(id, true);
        world.data.dirty = true;
    }

    // An active implant reclaimer uses up one cryo-stored human per cycle.
    static void updateImplantReclaimer(World world, Prop* prop) {
        if (!PropLogic.implantReclaimerActive(world, prop)) return;
        ulong offset = prop->data.implantReclaimer.tickOffset;
        ulong now = world.data.currentTick;
        // One human every implantReclaimerTicksPerHuman ticks after tickOffset, excluding the
        // offset tick, and only while humans remain. Example: offset 100 and period 50 give ticks
        // 150, 200…
        if (now > offset && (now - offset) % Constants.implantReclaimerTicksPerHuman == 0 && PropLogic.humansRemaining(world) > 0) {
            world.data.humansWasted++;
        }
    }

    // Respawning salvage: a taken part comes back after respawnTicksPerScrap ticks per unit it gives, one at a time;
    // an opened locker or panel closes itself refreshableAutoCloseTime ticks after opening.
    static void updateRefreshable(World world, Prop* prop) {
        ref RefreshableExtraData loot = ref prop->data.refreshable;
        ulong now = world.data.currentTick;
        // 0 and ulong.MaxValue both mean no close is pending.
        if (loot.lastOpened != ulong.MaxValue && loot.lastOpened != 0 && now >= loot.lastOpened && prop->getUpgraded(0)) {
            prop->setUpgraded(0, false);
            loot.lastOpened = ulong.MaxValue;
        }
        int missing = -1;
        // At most 64 entries are checked, whatever maxAmount says.
        for (int i = 0; i < loot.maxAmount && i < 64; i++) {
            if (!loot.getCollected(i)) { missing = i; break; }
        }
        // With nothing missing, the timer is stopped.
        if (missing < 0) {
            loot.nextRefreshTick = ulong.MaxValue;
            return;
        }
        // An amountPerPull of 0 counts as 1. Example: 3 per pull waits three times
        // respawnTicksPerScrap.
        ulong period = (ulong)(Constants.respawnTicksPerScrap * Math.Max(1, loot.amountPerPull));
        if (loot.nextRefreshTick == ulong.MaxValue) {
            loot.nextRefreshTick = now + period;
        } else if (now >= loot.nextRefreshTick) {
            // One entry returns per period; the next one is timed from the following tick.
            loot.setCollected(missing, true);
            loot.nextRefreshTick = ulong.MaxValue;
        }
    }

    public const float SUBSTRATE_MAKER_VISIT_DISTANCE = 8f;

    // Once any player has come near the Substrate Maker, the game counts it as found.
    static void updateSubstrateMakerVisited(World world, Prop* prop) {
        if (world.data.goalData.hasBeenToSubstrateMaker) return;
        // Empty player slots are skipped; the flag is never cleared here.
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++) {
            PlayerData player = world.data.players.get(i);
            if (player.id == NetUid.Empty) continue;
            if (((Vector3)player.position - (Vector3)prop->position).magnitude <= SUBSTRATE_MAKER_VISIT_DISTANCE) {
                world.data.goalData.hasBeenToSubstrateMaker = true;
                return;
            }
        }
    }

    // Substrate research points build up toward the next substrate; life support runs down by its decay rate.
    static void updateGoals(World world) {
        ref GoalData goals = ref world.data.goalData;
        float perSecond = PropLogic.calculateResearchPointsProducedPerSecond(world);
        // Example: 30 points a second at 60 ticks a second adds 0.5 a tick, stopping at 1000.
        if (goals.researchPointsProduced < 1000f && perSecond > 0) {
            goals.researchPointsProduced = Math.Min(1000f, goals.researchPointsProduced + perSecond / Constants.TICKS_PER_SECOND);
        }
        double decay = PropLogic.calculateLifeSupportDecayPerSecond(world);
        // Clamped so life support never drops below 0.
        goals.lifeSupportPointsRemaining = Math.Max(0.0, goals.lifeSupportPointsRemaining - decay / Constants.TICKS_PER_SECOND);
    }
}
