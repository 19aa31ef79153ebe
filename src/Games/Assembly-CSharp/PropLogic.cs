/*
 * Holds the game rules for props, working straight on World and raw Prop pointers. setupProp
 * builds a prop's nodes from its prototype and seeds its per-type data. The recalculate* methods
 * rebuild world-level lookup maps by scanning every allocated prop: goals and goal sinks,
 * decrypter-to-server links, fridge zones, area fluid source occupants, and door access levels per
 * sector. Effort, juice, capacity and occupancy queries read those maps, so they reflect the last
 * rebuild. Player actions (upgrades, collecting, crafting, vending, disintegrating) move counts in
 * and out of world.data.inventory and set dirty flags. deleteProp disconnects every pipe,
 * refunding Obtainium by pipe length, and removes orphaned intermediate pipe spheres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using static PropLogic;

/// <summary>
/// Stateless helpers: every method gets the World or Prop it acts on as an argument, apart from
/// tryCollectPart, which reads inventory and research through PiperMain.p.game.world.
/// </summary>
public static class PropLogic {
    /// <summary>
    /// Creates one node per entry in the prototype's node list, then seeds per-type data. Many
    /// types store ulong.MaxValue as their next tick; other methods here read that value as "not
    /// scheduled", for example getActiveSlotCrafterSlot and GetAccessServerCompletion.
    /// </summary>
    public static unsafe void setupProp(World world, Prop* prop, AllocatorContext allocator) {
        PropPrototype prototype = PropPrototypes.instance[prop->prototypeId];
        for (int i = 0; i < prototype.nodes.Count; i++) {
            // Each node's connection layout comes from the prototype entry at the same index, so
            // node i of the prop matches prototype.nodes[i].
            NodeHandle nodeHandle = NodeLogic.addNode(world, prototype.nodes[i].connections, allocator);
            world.get(nodeHandle)->owner = prop->getHandleToSelf();
            // indexInOwner records the loop position. outputPointSatisfied reads it to pick out
            // the Collector's second node.
            world.get(nodeHandle)->indexInOwner = i;
            world.get(nodeHandle)->dependsOnNode0 = prototype.nodes[i].dependsOnNode0;
            prop->addNode(nodeHandle);
        }

        switch (prop->prototypeId) {
            case PropPrototypeId.PipePassThrough:
                // Joins connection point 1 of node 0 to connection point 1 of node 1, so the prop
                // routes flow between its own two nodes. The prototype must define at least two
                // nodes, each with at least two points.
                NodeLogic.connect(world, prop->getNode(0).p->getConnectionPoint(1), prop->getNode(1).p->getConnectionPoint(1));
                break;
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
            case PropPrototypeId.RefreshableBox:
            case PropPrototypeId.RefreshableTank:
                prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                // Only the box and the tank get maxAmount, item, pull size and research set here.
                // The other refreshable types get only the unscheduled refresh tick.
                switch (prop->prototypeId) {
                    case PropPrototypeId.RefreshableBox:
                        prop->data.refreshable.maxAmount = 1;
                        prop->data.refreshable.givenItem = InventoryItemPrototypeId.Obtainium;
                        prop->data.refreshable.amountPerPull = 13;
                        prop->data.refreshable.requiredId = ResearchId.Base;
                        break;
                    case PropPrototypeId.RefreshableTank:
                        prop->data.refreshable.maxAmount = 1;
                        prop->data.refreshable.givenItem = InventoryItemPrototypeId.Obtainium;
                        prop->data.refreshable.amountPerPull = 35;
                        prop->data.refreshable.requiredId = ResearchId.Base;
                        break;
                }
                break;
            case PropPrototypeId.PlaceableLamp:
                // The lamp reuses the junk data block to name the item it stands for.
                prop->data.junk.givenItem = InventoryItemPrototypeId.LightUnit;
                break;
            case PropPrototypeId.Sublimator:
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                prop->data.itemMaker.maxStored = Constants.sublimatorMaxStored;
                break;
            case PropPrototypeId.VendingMachine:
                prop->data.itemMaker.maxInput = 100;
                break;
            case PropPrototypeId.Consolidator:
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                // Picks the storage cap from upgrade slot 0, using the same 300 that
                // trySetUpgradeSlot writes, so a prop set up again keeps the cap its upgrade state
                // calls for.
                prop->data.itemMaker.maxStored = prop->getUpgraded(0) ? 300 : Constants.consolidatorStorage;
                break;
            case PropPrototypeId.ResearchNode: {
                ResearchId researchId = prop->data.researchNode.researchId;
                // TryGetValue leaves info null for an unknown research id, and the
                // null-conditional turns that into a null inputs array.
                Constants.researchDescriptions.TryGetValue(researchId, out var info);
                FluidPrototypeId[] inputs = info?.inputFluids;

                Node* researchInputNode = world.get(prop->getNode(0));
                for (int ci = 0; ci < researchInputNode->connectionPointCount; ci++) {
                    ConnectionPoint* cp = world.get(researchInputNode->getConnectionPoint(ci));
                    // Types connection points by position. With two input fluids on a node of
                    // three points, points 0 and 1 get those fluids and point 2 gets None, which
                    // researchNodeSatisfied then skips.
                    FluidPrototypeId needed = inputs != null && ci < inputs.Length ? inputs[ci] : FluidPrototypeId.None;
                    cp->setStaticItemType(world, needed);
                }

                // Marks the research node as built. deleteProp clears this mark when the node is
                // removed.
                if (researchId != ResearchId.None) {
                    world.data.researchNodesBuilt.setNodeBuilt(researchId, true);
                }

                break;
            }
            case PropPrototypeId.Fabricator:
            case PropPrototypeId.Keysmith:
            case PropPrototypeId.SocketStation:
            case PropPrototypeId.Recycler:
            case PropPrototypeId.TankDrainer:
            case PropPrototypeId.Compressor:
            case PropPrototypeId.Splicer:
            case PropPrototypeId.Crimper:
            case PropPrototypeId.Collector:
                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                // Sets recipe to -1 before the call. trySetSlotCrafterRecipe returns early when
                // the index equals the current recipe, so without this a zero field would skip
                // setup and leave slotCount unset. If the prototype has no recipe 0, recipe stays
                // -1 and no slots are opened.
                prop->data.slotCrafter.recipe = -1;
                PropLogic.trySetSlotCrafterRecipe(world, prop, 0);
                break;
            case PropPrototypeId.AccessServer:
                prop->data.accessServer.nextLevelUpTick = ulong.MaxValue;
                prop->data.accessServer.lastCycleLength = 0;
                prop->data.accessServer.lastEffort = 0;
                break;
            case PropPrototypeId.StackableCrate:
                prop->data.stackable.stackSize = 1;
                prop->data.stackable.maxStackSize = 5;
                break;
            case PropPrototypeId.UnpackerPlatform:
                // Unlike the other machines, the platform is scheduled for the current tick, so it
                // is due at once rather than idle.
                prop->data.unpackerPlatform.nextUnpackTick = world.data.currentTick;
                prop->data.unpackerPlatform.cycleRunning = false;
                prop->data.unpackerPlatform.lastEffort = 0;
                prop->data.unpackerPlatform.lastCycleLength = Constants.UNPACKER_CYCLE_LENGTH_MAX;
                prop->data.unpackerPlatform.resourcesStored = 0;
                break;
            case PropPrototypeId.UnpackerOutlet:
                // 2 matches trySetUpgradeSlot's outlet formula with no upgrades (2 × 1 × 1).
                prop->data.unpackerOutlet.maxStored = 2;
                prop->data.unpackerOutlet.currentStored = 0;
                break;
            case PropPrototypeId.ConnectorRackNormal:
            case PropPrototypeId.ConnectorRackSmall: {
                // Every connection point on every node of a rack takes the rack's pipe type, so
                // all of the rack's ends accept the same pipe.
                PipeType rackPipeType = ConnectorRacks.pipeType(prop->prototypeId);
                for (int ni = 0; ni < prop->nodeCount; ni++) {
                    Node* node = world.get(prop->getNode(ni));
                    for (int ci = 0; ci < node->connectionPointCount; ci++) {
                        world.get(node->getConnectionPoint(ci))->pipeType = rackPipeType;
                    }
                }
                break;
            }
            // The switch has no default, so prototypes not named anywhere in it also get nothing
            // beyond their nodes.
            case PropPrototypeId.BigPipeSplitter:
            case PropPrototypeId.FridgeZone:
            case PropPrototypeId.ColdBooster:
            case PropPrototypeId.FloatingPlatform:
            case PropPrototypeId.Siphon:
            case PropPrototypeId.Scrubber:
            case PropPrototypeId.UnpackerBooster:
            case PropPrototypeId.Decrypter:
                // no initialisation needed
                break;
        }
    }

    // ______________ Life Support ______________

    public static double calculateLifeSupportSecondsRemaining(World world) {
        // Remaining points divided by points lost per second. With no Life Support goal the
        // divisor is 1e-18, which makes the result enormous.
        return world.data.goalData.lifeSupportPointsRemaining / calculateLifeSupportDecayPerSecond(world);
    }

    /// <summary>
    /// Uses the first LifeSupport prop found in world.goals, so recalculateGoalAssignments must
    /// have run since that prop was placed.
    /// </summary>
    public static unsafe double calculateLifeSupportDecayPerSecond(World world) {
        // Find the placed Life Support goal
        Prop* lifePropSupport = null;
        for (int i = 0; i < world.goals.Count; i++) {
            Prop* goalProp = world.tryGet(world.goals[i]);
            if (goalProp != null && goalProp->prototypeId == PropPrototypeId.LifeSupport) {
                lifePropSupport = goalProp;
                break;
            }
        }

        if (lifePropSupport == null) {
            return 1.0 / 1000000000000000000.0; // basically cannot die
        }

        // Juice is capped at lifeSupportMaxRequiredGoalJuice, then scaled by 2,000,000 to give the
        // blend weight.
        double percentageOfMax = Math.Min(calculateGoalJuicePerSecond(world, lifePropSupport->getHandleToSelf()), Constants.lifeSupportMaxRequiredGoalJuice) / 2000000.0;
        double maxDuration = 30 * 24 * 60 * 60;
        double minDuration = 400.0 * 365 * 24 * 60 * 60;

        // Blends the 30-day figure with the 400-year figure by that weight, then divides the
        // 30-day figure by the result. At weight 0 the decay is exactly 1 per second. At weight
        // 0.5 the blend is 1,296,000 + 6,307,200,000 = 6,308,496,000 seconds, giving a decay of
        // about 0.00041 per second.
        double averageDuration = maxDuration * (1.0 - percentageOfMax) + minDuration * percentageOfMax;
        return maxDuration / averageDuration;
    }

    // ______________ Substrate assignment ______________

    public static unsafe void recalculateGoalAssignments(World world) {
        // Rebuilds both collections from scratch. Goals are the SubstrateMaker and LifeSupport
        // props in slab order, and the first of each kind is the one other methods use.
        world.goals.Clear();
        world.goalSinkToGoalMap.Clear();

        for (int sIndex = 0; sIndex < world.props.slabs.size; sIndex++) {
            Prop* prop = world.props.slabs.get(sIndex);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId == PropPrototypeId.SubstrateMaker || prop->prototypeId == PropPrototypeId.LifeSupport) {
                world.goals.Add(prop->getHandleToSelf());
            }
        }

        // assign each sink into the goals
        for (int sIndex = 0; sIndex < world.props.slabs.size; sIndex++) {
            Prop* prop = world.props.slabs.get(sIndex);
            if (!prop->slabHeader.allocated) continue;

            // Every EndGoalSink is tied to its nearest goal by squared distance. The strict
            // less-than keeps the earlier goal on a tie. With no goals, closestGoal stays
            // PropHandle.Null.
            if (prop->prototypeId == PropPrototypeId.EndGoalSink) {
                double minDist = double.MaxValue;
                PropHandle closestGoal = PropHandle.Null;
                foreach (PropHandle goalHandle in world.goals) {
                    Prop* goal = world.get(goalHandle);
                    Vector3 delta = goal->position - prop->position;
                    double dist = Vector3.SqrMagnitude(delta);
                    if (dist < minDist) {
                        minDist = dist;
                        closestGoal = goalHandle;
                    }
                }

                if (closestGoal != null) {
                    world.goalSinkToGoalMap[prop->getHandleToSelf()] = closestGoal;
                }
            }
        }
    }

    // ______________ Max door access level per sector ______________

    static bool IsDoor(PropPrototypeId id) {
        // The seven prototypes counted as doors for sector access levels.
        switch (id) {
            case PropPrototypeId.DoorSingleItem:
            case PropPrototypeId.DoorMaint:
            case PropPrototypeId.DoorGarageItem:
            case PropPrototypeId.DoorHatch:
            case PropPrototypeId.MassiveDoor:
            case PropPrototypeId.DoorSingleGlass:
            case PropPrototypeId.DoorTriplePanel:
                return true;
            default:
                return false;
        }
    }

    public static unsafe void recalculateMaxDoorAccessLevels(World world) {
        // Resets every sector to 0 before taking maxima, so a sector whose doors were all removed
        // drops back to 0.
        for (int i = 0; i < world.maxDoorAccessLevelPerSector.Length; i++) {
            world.maxDoorAccessLevelPerSector[i] = 0;
        }

        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && IsDoor(prop->prototypeId)) {
                SectorId sector = prop->data.door.sector;
                // Doors with no sector are ignored. For any other door, the sector's enum value is
                // the array index.
                if (sector != SectorId.None) {
                    int accessLevel = prop->data.door.accessLevel;
                    if (accessLevel > world.maxDoorAccessLevelPerSector[(int)sector]) {
                        world.maxDoorAccessLevelPerSector[(int)sector] = accessLevel;
                    }
                }
            }
        }
    }

    // ______________ Substrate ______________

    public static SubstrateBuildData GetCurrentSubstrateBuildData(World world) {
        // Build data is chosen by how many substrates have been claimed so far, so each claim
        // moves to the next tier.
        return Constants.GetSubstrateBuildData(world.data.goalData.substratesClaimed);
    }

    /// <summary>
    /// Effort counts only goal sinks assigned to the substrate maker that SubstrateHandle finds.
    /// </summary>
    public static int calculateSubstrateEffort(World world) {
        return calculateEffortProvided(world, SubstrateHandle(world));
    }

    // Interpolates build time from shortest..longest by where effort lands in [minEffort..effortCap]. -1 if below minimum.
    public static float calculateEffortLerpAlpha(int effort, int minEffort, int effortCap) {
        // The minimum check comes before the degenerate-range check, so effort below the minimum
        // still gives -1 even when cap <= min. Example: effort 150, min 100, cap 300 gives
        // (150-100)/200 = 0.25. Effort 500 is clamped to 300 and gives 1.0.
        if (effort < minEffort) return -1.0f;
        int clamped = Math.Min(effort, effortCap);
        if (effortCap <= minEffort) return 1.0f;
        return (float)(clamped - minEffort) / (float)(effortCap - minEffort);
    }

    // True once a research node's machine is built and every input point holds its required fluid.
    public static unsafe bool researchNodeSatisfied(Prop* prop) {
        // Upgrade slot 0 must be installed. Points whose type is None were given no fluid by
        // setupProp and do not block.
        if (!prop->getUpgraded(0)) return false;
        Node* researchInputNode = prop->getNode(0).p;
        for (int ci = 0; ci < researchInputNode->connectionPointCount; ci++) {
            ConnectionPoint* cp = researchInputNode->getConnectionPoint(ci).p;
            if (cp->staticItemType == FluidPrototypeId.None) continue;
            if (!cp->satisfied) return false;
        }
        return true;
    }

    /// <summary>
    /// Lerps from longestTime at alpha 0 to shortestTime at alpha 1, divides by 60, and returns
    /// 1000 over that. Example: times 600 and 120 at alpha 0.5 give 360, then 6, then about 166.7.
    /// The 1000 matches the threshold that getAvailableSubstrates tests.
    /// </summary>
    public static float calculateResearchPointsProducedPerSecond(World world) {
        var buildData = GetCurrentSubstrateBuildData(world);
        int effort = calculateSubstrateEffort(world);

        float alpha = calculateEffortLerpAlpha(effort, buildData.minEffort, buildData.effortCap);
        if (alpha < 0) return 0;

        float inMinutes = Mathf.Lerp(buildData.longestTime, buildData.shortestTime, alpha) / 60.0f;
        return 1000.0f / inMinutes;
    }

    /// <summary>
    /// Returns PropHandle.Null when world.goals holds no SubstrateMaker.
    /// </summary>
    public static unsafe PropHandle SubstrateHandle(World world) {
        PropHandle handle = PropHandle.Null;
        for (int i = 0; i < world.goals.Count; i++) {
            Prop* prop = world.tryGet(world.goals[i]);
            if (prop != null && prop->prototypeId == PropPrototypeId.SubstrateMaker) {
                handle = world.goals[i];
                break;
            }
        }
        return handle;
    }

    /// <summary>
    /// Starts from 0.00005, so the result is never zero and the life support decay always has a
    /// positive weight to work with.
    /// </summary>
    public static unsafe float calculateGoalJuicePerSecond(World world, PropHandle goalConsumer) {
        float result = 0.00005f;
        foreach (var goalSinkAndGoal in world.goalSinkToGoalMap) {
            Prop* goalSink = world.get(goalSinkAndGoal.Key);
            // Re-reads the map by the sink's own handle, which gives the same goal as the pair's
            // value. Sinks tied to another goal are skipped.
            if (world.goalSinkToGoalMap[goalSink->getHandleToSelf()] != goalConsumer) continue;
            for (int n = 0; n < goalSink->nodeCount; n++) {
                Node* node = world.get(goalSink->getNode(n));
                if (!node->satisfied) continue;
                // A satisfied node's worth comes from the fluid type on its first connection
                // point.
                float jps = Constants.goalSinkNodeValues[world.get(node->getConnectionPoint(0))->staticItemType].value;
                // Each installed upgrade doubles the value, and the value is then divided once per
                // claimed substrate. Example: value 10 with both upgrades is 40; with two claims
                // and a factor of 2.5 that becomes 40 / 6.25 = 6.4.
                if (goalSink->getUpgraded(0)) jps *= 2;
                if (goalSink->getUpgraded(1)) jps *= 2;
                // Each claimed substrate divides the juice/s by 2.5.
                for (int sl = 0; sl < world.data.goalData.substratesClaimed; sl++) jps /= Constants.substrateIncrementalIncreaseFactor;
                result += jps;
            }
        }
        return result;
    }

    /// <summary>
    /// Same walk as calculateGoalJuicePerSecond, but in integers, with no base amount and no
    /// division per claimed substrate.
    /// </summary>
    public static unsafe int calculateEffortProvided(World world, PropHandle goalConsumer) {
        int result = 0;
        foreach (var goalSinkAndGoal in world.goalSinkToGoalMap) {
            Prop* goalSink = world.get(goalSinkAndGoal.Key);
            if (world.goalSinkToGoalMap[goalSink->getHandleToSelf()] != goalConsumer) continue;
            for (int n = 0; n < goalSink->nodeCount; n++) {
                Node* node = world.get(goalSink->getNode(n));
                if (!node->satisfied) continue;
                int nodeValue = Constants.goalSinkNodeValues[world.get(node->getConnectionPoint(0))->staticItemType].value;
                if (goalSink->getUpgraded(0)) nodeValue *= 2;
                if (goalSink->getUpgraded(1)) nodeValue *= 2;
                result += nodeValue;
            }
        }
        return result;
    }

    // ______________ Market ______________

    // An input point consumes the chain only when satisfied and, where its node has outputs, one of them is consuming.
    public static unsafe bool inputPointConsuming(World world, ConnectionPoint* point) {
        // Research node inputs return before the output check. Otherwise the node needs at least
        // one consuming output, or no outputs at all. Example: a node with two outputs, neither
        // consuming, gives false; a node with only inputs gives true.
        if (!point->satisfied) return false;
        Node* owner = world.get(point->owner);
        // A Research Node input consumes as soon as its required fluid arrives — no toggle.
        Prop* ownerProp = world.tryGet(owner->owner);
        if (ownerProp != null && ownerProp->prototypeId == PropPrototypeId.ResearchNode) return true;
        bool hasMachine = false;
        bool anyOn = false;
        for (int p = 0; p < owner->connectionPointCount; ++p) {
            ConnectionPointHandle handle = owner->getConnectionPoint(p);
            ConnectionPoint* cp = world.get(handle);
            if (cp->connectionType != ConnectionPointType.Output) continue;
            hasMachine = true;
            if (cp->consuming) anyOn = true;
        }
        return anyOn || !hasMachine;
    }

    // An output point is satisfied when its source allows it, its fluid passes through a satisfied input, or its node's own inputs are satisfied.
    public static unsafe bool outputPointSatisfied(World world, ConnectionPoint* point) {
        // Source props and research nodes return from the switch, so their outputs never reach the
        // passthrough or own-input checks.
        Node* owner = world.get(point->owner);
        Prop* prop = world.tryGet(owner->owner);
        switch (prop != null ? prop->prototypeId : PropPrototypeId.None) {
            case PropPrototypeId.SourceSpark:
            case PropPrototypeId.SourceMultiOperations:
                // Output i of these sources needs upgrade slot i installed.
                return prop->getUpgraded(point->indexInOwner);
            case PropPrototypeId.SourceMulti:
                // SourceMulti output 0 is always on, and output i needs upgrade slot i-1. For
                // example, output 2 is gated by slot 1.
                return point->indexInOwner == 0 || prop->getUpgraded(point->indexInOwner - 1);
            case PropPrototypeId.ResearchNode:
                // Once a research node is done its fluid source always provides what it emits — never blocks a downstream machine.
                return world.data.researchData.getUnlocked(prop->data.researchNode.researchId);
            case PropPrototypeId.Collector:
                // The Collector's second node is claimed via the linked Scrubber being active.
                if (owner->indexInOwner == 1) return collectorActive(world, prop);
                // The Collector's first node falls through to the generic checks below.
                break;
        }
        // A fluid that also arrives on a satisfied input of the same node simply passes through.
        if (point->staticItemType != FluidPrototypeId.None && hasConnectedInputOfType(world, owner, point->staticItemType)) {
            return true;
        }
        return NodeLogic.ownInputsSatisfied(world, owner);
    }

    // True if any connected input point of this fluid type on the node is delivering into it.
    static unsafe bool hasConnectedInputOfType(World world, Node* node, FluidPrototypeId fluidType) {
        // Looks only at input points that are satisfied and carry the exact fluid type. It does
        // not check what they are linked to.
        for (int p = 0; p < node->connectionPointCount; ++p) {
            ConnectionPoint* cp = world.get(node->getConnectionPoint(p));
            if (!cp->satisfied || cp->connectionType != ConnectionPointType.Input) continue;
            if (cp->staticItemType == fluidType) return true;
        }
        return false;
    }

    // True if the node carries this fluid type on both an input and an output — a pure passthrough.
    public static unsafe bool nodeHasPassthroughPair(World world, Node* node, FluidPrototypeId fluidType) {
        // A None fluid type never counts as a pair.
        if (fluidType == FluidPrototypeId.None) return false;
        bool hasInput = false;
        bool hasOutput = false;
        for (int p = 0; p < node->connectionPointCount; ++p) {
            ConnectionPoint* cp = world.get(node->getConnectionPoint(p));
            if (cp->staticItemType != fluidType) continue;
            if (cp->connectionType == ConnectionPointType.Input) hasInput = true;
            else if (cp->connectionType == ConnectionPointType.Output) hasOutput = true;
        }
        return hasInput && hasOutput;
    }

    /// <summary>
    /// The refreshable collected bit marks a part that is ready to take. Taking it clears the bit
    /// and adds amountPerPull of givenItem. Other types set their bit once research and any needed
    /// item are present, and the needed item costs one unit.
    /// </summary>
    public static unsafe void tryCollectPart(World world, Prop* prop, int index) {
        switch (prop->prototypeId) {
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
            case PropPrototypeId.RefreshableBox:
            case PropPrototypeId.RefreshableTank:
                if (!prop->data.refreshable.getCollected(index)) return;
                prop->data.refreshable.setCollected(index, false);
                PiperMain.p.game.world.data.inventory.adjustCount(prop->data.refreshable.givenItem, prop->data.refreshable.amountPerPull);
                break;
            case PropPrototypeId.AccessServer: {
                // Both the AccessServer branch and the default branch index
                // multiPartCollectableMap by prototype and part, so the index must be inside that
                // part list.
                var part = Constants.multiPartCollectableMap[prop->prototypeId][index];
                bool researchMet = PiperMain.p.game.world.data.researchData.getUnlocked(part.requiredResearchId);
                bool hasNeeded = part.neededItem == InventoryItemPrototypeId.None ||
                                 PiperMain.p.game.world.data.inventory.getCount(part.neededItem) > 0;
                if (!(researchMet && hasNeeded)) break;
                prop->data.accessServer.setCollected(index, true);
                if (part.obtainedItem != InventoryItemPrototypeId.None) PiperMain.p.game.world.data.inventory.adjustCount(part.obtainedItem, part.obtainedAmount);
                if (part.neededItem != InventoryItemPrototypeId.None) PiperMain.p.game.world.data.inventory.adjustCount(part.neededItem, -1);
                break;
            }
            default: {
                var part = Constants.multiPartCollectableMap[prop->prototypeId][index];
                bool researchMet = PiperMain.p.game.world.data.researchData.getUnlocked(part.requiredResearchId);
                bool hasNeeded = part.neededItem == InventoryItemPrototypeId.None ||
                                 PiperMain.p.game.world.data.inventory.getCount(part.neededItem) > 0;
                if (researchMet && hasNeeded) {
                    prop->data.multiPart.setCollected(index, true);
                    if (part.obtainedItem != InventoryItemPrototypeId.None) PiperMain.p.game.world.data.inventory.adjustCount(part.obtainedItem, part.obtainedAmount);
                    if (part.neededItem != InventoryItemPrototypeId.None) PiperMain.p.game.world.data.inventory.adjustCount(part.neededItem, -1);
                }
                break;
            }
        }

        // Only the Collectable* types are removed once emptied. The other multi-part types stay in
        // place after every part is taken.
        switch (prop->prototypeId) {
            case PropPrototypeId.CollectableLocker:
            case PropPrototypeId.CollectableWorkshopTable:
            case PropPrototypeId.CollectableWorkshopCrate:
            case PropPrototypeId.CollectableWorkshopBox:
            case PropPrototypeId.CollectableLaderFunnel:
            case PropPrototypeId.CollectableLaderMultiTank:
            case PropPrototypeId.CollectableLaderTank:
            case PropPrototypeId.CollectableToolboxCrate:
            case PropPrototypeId.CollectableToolBoxPanel:
            case PropPrototypeId.CollectableGlassmakerCabinet: {
                // if this is the last part that needed to be taken, delete the whole object
                CollectablePartData[] parts = Constants.multiPartCollectableMap[prop->prototypeId];
                // isLastUncollected stays true only if every part index in the prototype's list
                // reads as collected, including the one just taken.
                bool isLastUncollected = true;
                for (int pi = 0; pi < parts.Length; pi++) {
                    if (!prop->data.multiPart.getCollected(pi)) { isLastUncollected = false; break; }
                }
                // deleteProp frees the prop, and nothing after this reads it.
                if (isLastUncollected) deleteProp(world, prop);
                break;
            }
        }
    }

    // The total mats it takes to place a prop of this type — its craft cost plus every selected upgrade's material
    // cost — for copying.
    public static Dictionary<InventoryItemPrototypeId, int> copyCosts(PropPrototypeId id, byte upgradeMask) {
        // Sums by item. Example: craft cost 5 Obtainium, slot 0 costing 3 Obtainium, slot 1
        // costing 2 of another item, mask 0b11 gives Obtainium 8 and the other item 2.
        Dictionary<InventoryItemPrototypeId, int> costs = new Dictionary<InventoryItemPrototypeId, int>();
        PropPrototype proto = PropPrototypes.instance[id];
        if (proto.craftCost > 0) costs[proto.craftCostItemId] = proto.craftCost;
        // A byte mask holds at most 8 slots, so slots past 8 are never counted, and set bits past
        // the slot count are ignored here.
        for (int u = 0; u < proto.upgradeSlots.Count && u < 8; u++) {
            if (((upgradeMask >> u) & 1) == 0) continue;
            UpgradeSlotPrototype slot = proto.upgradeSlots[u];
            if (slot.itemType == InventoryItemPrototypeId.None) continue;
            costs.TryGetValue(slot.itemType, out int have);
            costs[slot.itemType] = have + slot.itemQuantity;
        }
        return costs;
    }

    // Whether the copy's whole build is affordable: every selected upgrade's research is unlocked (a locked mask is
    // rejected outright) and the summed material cost is in inventory.
    public static bool canAffordCopy(World world, PropPrototypeId id, byte upgradeMask) {
        // Mask bits at or above the slot count reject the copy. With 3 slots, mask 0b1000 shifted
        // right by 3 is 1, so the copy fails. The check is skipped when there are 8 or more slots,
        // because every byte bit then names a slot.
        PropPrototype proto = PropPrototypes.instance[id];
        if (proto.upgradeSlots.Count < 8 && (upgradeMask >> proto.upgradeSlots.Count) != 0) return false;
        for (int u = 0; u < proto.upgradeSlots.Count && u < 8; u++) {
            if (((upgradeMask >> u) & 1) == 0) continue;
            ResearchId rid = proto.upgradeSlots[u].researchId;
            if (rid != ResearchId.None && !world.data.researchData.getUnlocked(rid)) return false;
        }
        foreach (KeyValuePair<InventoryItemPrototypeId, int> cost in copyCosts(id, upgradeMask)) {
            if (world.data.inventory.getCount(cost.Key) < cost.Value) return false;
        }
        return true;
    }

    /// <summary>
    /// Acts only when the request changes state. Installing needs the research (or none) and enough
    /// of the item (or no item), takes the cost and runs the type's side effects. Removing refunds
    /// the cost with no research check.
    /// </summary>
    public static unsafe void trySetUpgradeSlot(World world, Prop* prop, int index, bool upgraded) {
        var prototype = PropPrototypes.instance[prop->prototypeId].upgradeSlots[index];
        var itemType = prototype.itemType;
        var itemQuantity = prototype.itemQuantity;
        // Implant Reclaimer: slot 1 requires slot 0.
        if (upgraded && prop->prototypeId == PropPrototypeId.ImplantReclaimer && index == 1 && !prop->getUpgraded(0)) return;
        bool researchMet = prototype.researchId == ResearchId.None || world.data.researchData.getUnlocked(prototype.researchId);
        if (upgraded && !prop->getUpgraded(index) && researchMet) {
            if (world.data.inventory.getCount(itemType) >= itemQuantity || itemType == InventoryItemPrototypeId.None) {
                prop->setUpgraded(index, true);
                if (itemType != InventoryItemPrototypeId.None) world.data.inventory.adjustCount(itemType, -itemQuantity);
                world.data.dirty = true;
                switch (prop->prototypeId) {
                    case PropPrototypeId.Consolidator:
                        prop->data.itemMaker.maxStored = 300;
                        // force the machine to reschedule, in case it was sitting idle because it was full
                        prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                        break;
                    case PropPrototypeId.OverheadLocker:
                    case PropPrototypeId.LootablePanel:
                        // Stores a future tick, current tick plus the auto-close delay. Removing
                        // the upgrade sets it back to ulong.MaxValue.
                        prop->data.refreshable.lastOpened = world.data.currentTick + Constants.refreshableAutoCloseTime;
                        break;
                    case PropPrototypeId.UnpackerPlatform:
                        if (index == 0) world.data.unpackerDirty = true;
                        break;
                    case PropPrototypeId.UnpackerOutlet: {
                        // Each installed slot doubles the base of 2, giving 2, 4 or 8.
                        int capacityPerOutlet = 2 * (prop->getUpgraded(0) ? 2 : 1) * (prop->getUpgraded(1) ? 2 : 1);
                        prop->data.unpackerOutlet.maxStored = capacityPerOutlet;
                        break;
                    }
                    case PropPrototypeId.AccessServer:
                    case PropPrototypeId.Decrypter:
                        world.data.decrypterDirty = true;
                        break;
                    case PropPrototypeId.ImplantReclaimer:
                        // Restarts the reclaimer's cycle clock, so implantReclaimerCycleProgress
                        // counts from the moment slot 1 goes in.
                        if (index == 1) prop->data.implantReclaimer.tickOffset = world.data.currentTick;
                        break;
                    case PropPrototypeId.CapstoneNode:
                        // Unlocks PipeVision. Removing this upgrade does not lock it again.
                        world.data.researchData.setUnlocked(ResearchId.PipeVision, true);
                        break;
                }
            }
        } else if (!upgraded && prop->getUpgraded(index)) {
            prop->setUpgraded(index, false);
            if (itemType != InventoryItemPrototypeId.None) world.data.inventory.adjustCount(itemType, itemQuantity);
            world.data.dirty = true;
            switch (prop->prototypeId) {
                case PropPrototypeId.Consolidator:
                    // Pays out the stored Obtainium before the cap shrinks, so the stored count
                    // cannot sit above the smaller limit.
                    tryCollectItems(world, prop);
                    prop->data.itemMaker.maxStored = Constants.consolidatorStorage;
                    prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                    break;
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.LootablePanel:
                    prop->data.refreshable.lastOpened = ulong.MaxValue;
                    break;
                case PropPrototypeId.UnpackerPlatform:
                    if (index == 0) world.data.unpackerDirty = true;
                    break;
                case PropPrototypeId.UnpackerOutlet: {
                    int capacityPerOutlet = 2 * (prop->getUpgraded(0) ? 2 : 1) * (prop->getUpgraded(1) ? 2 : 1);
                    prop->data.unpackerOutlet.maxStored = capacityPerOutlet;
                    // Stored amounts above the new cap go back to inventory as Cluster. Example: 8
                    // stored with both slots, remove slot 1 while slot 0 stays; the cap drops to 4
                    // and 4 are refunded.
                    if (prop->data.unpackerOutlet.currentStored > capacityPerOutlet) {
                        int refund = prop->data.unpackerOutlet.currentStored - capacityPerOutlet;
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Cluster, refund);
                        prop->data.unpackerOutlet.currentStored = capacityPerOutlet;
                    }
                    break;
                }
                case PropPrototypeId.AccessServer:
                case PropPrototypeId.Decrypter:
                    world.data.decrypterDirty = true;
                    break;
                // Dropping slot 0 removes slot 1 through the same method, which refunds slot 1's
                // cost as well.
                case PropPrototypeId.ImplantReclaimer:
                    // removing the build upgrade (slot 0) takes slot 1 down with it
                    if (index == 0 && prop->getUpgraded(1)) trySetUpgradeSlot(world, prop, 1, false);
                    break;
            }
        }
    }

    // ______________ Buy shop ______________

    public static void tryBuyItem(World world, InventoryItemPrototypeId itemId) {
        // Buys one unit for the recipe cost in Obtainium and does nothing if the player holds too
        // little. Prototypes that resolve to null are ignored.
        var instance = InventoryItemPrototypes.instance[itemId];
        if (instance == null) return;
        var cost = instance.recipe.cost;
        if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) >= cost) {
            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, cost * -1);
            world.data.inventory.adjustCount(itemId, 1);
        }
    }

    // A Vending Machine's sale: the item's cost comes out of the Obtainium inserted into it.
    public static unsafe void tryVendItem(World world, Prop* machine, InventoryItemPrototypeId itemId) {
        // Takes the cost from the machine's stored Obtainium and credits it to inventory, so
        // tryBuyItem then spends that same amount. Inventory Obtainium ends unchanged, and the
        // machine's input pays.
        int cost = InventoryItemPrototypes.instance[itemId].recipe.cost;
        if (machine->data.itemMaker.inputCount < cost) return;
        machine->data.itemMaker.inputCount -= cost;
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, cost);
        tryBuyItem(world, itemId);
    }

    // ______________ Slot Crafter ______________

    public static unsafe void trySetSlotCrafterInput(World world, Prop* prop, int slotIndex, bool value) {
        // Works with the current recipe. With no valid recipe, for example recipe -1, it does
        // nothing.
        SlotCrafterRecipe? recipe = getCurrentSlotCrafterRecipe(prop);
        if (recipe == null) return;

        if (value) {
            // Asking for an input that is already set, or clearing one that is not, does nothing.
            if (prop->data.slotCrafter.getInput(slotIndex)) return;
            // Every input is checked before any is spent, so a shortfall on any item leaves
            // inventory untouched.
            if (recipe.HasInput) {
                foreach ((InventoryItemPrototypeId, int) item in recipe.inputs!) {
                    var itemId = item.Item1;
                    int quantity = item.Item2;
                    if (world.data.inventory.getCount(itemId) < quantity) return;
                }

                foreach ((InventoryItemPrototypeId, int) item in recipe.inputs!) {
                    var itemId = item.Item1;
                    int quantity = item.Item2;
                    world.data.inventory.adjustCount(itemId, -quantity);
                }
            }
            // Recipes with no inputs just flag the slot as fed, at no cost.
            prop->data.slotCrafter.setInput(slotIndex, true);
        } else {
            // Clearing refunds the current recipe's full input list. This is why
            // trySetSlotCrafterRecipe must clear slots before it switches recipe.
            if (!prop->data.slotCrafter.getInput(slotIndex)) return;
            if (recipe.HasInput) {
                foreach ((InventoryItemPrototypeId, int) item in recipe.inputs!) {
                    var itemId = item.Item1;
                    int quantity = item.Item2;
                    world.data.inventory.adjustCount(itemId, quantity);
                }
            }
            prop->data.slotCrafter.setInput(slotIndex, false);
        }
    }

    /// <summary>
    /// Adds the recipe's output to inventory and clears the slot's output bit. It does nothing
    /// without a recipe or without an output in the slot.
    /// </summary>
    public static unsafe void tryCollectSlotCrafterOutput(World world, Prop* prop, int slotIndex) {
        SlotCrafterRecipe? recipe = getCurrentSlotCrafterRecipe(prop);
        if (recipe == null) return;
        if (!prop->data.slotCrafter.getOutput(slotIndex)) return;

        world.data.inventory.adjustCount(recipe.outputId, recipe.outputAmount);
        prop->data.slotCrafter.setOutput(slotIndex, false);
    }

    public static unsafe void trySlotCrafterSlotInteract(World world, Prop* prop, int slotIndex) {
        if (slotIndex >= prop->data.slotCrafter.slotCount) return;
        SlotCrafterRecipe? recipe = getCurrentSlotCrafterRecipe(prop);
        if (recipe == null) return;

        // needsInput is true when the recipe has no inputs.
        bool hasOutput = prop->data.slotCrafter.getOutput(slotIndex);
        bool hasInput = prop->data.slotCrafter.getInput(slotIndex);
        bool needsInput = !recipe.HasInput;
        // For an input-free recipe, taking the output re-arms the slot at once so it can run
        // again.
        if (hasOutput) {
            tryCollectSlotCrafterOutput(world, prop, slotIndex);
            if (needsInput) trySetSlotCrafterInput(world, prop, slotIndex, true);
        } else if (hasInput && needsInput) {
            // An input-free recipe's slot that is already fed and has no output is left alone.
            return;
        } else {
            // Otherwise toggles the slot: an empty slot is fed at the recipe's cost, and a fed
            // slot is emptied with a refund.
            trySetSlotCrafterInput(world, prop, slotIndex, !hasInput);
        }
    }

    public static unsafe void trySetSlotCrafterRecipe(World world, Prop* prop, int recipeIndex) {
        // Re-selecting the current recipe, or picking an index with no recipe, changes nothing.
        if (recipeIndex == prop->data.slotCrafter.recipe) return;
        SlotCrafterRecipe? recipe = getSlotCrafterRecipe(prop, recipeIndex);
        if (recipe == null) return;

        // Collects outputs and refunds inputs under the old recipe first. Changing the recipe
        // field before this loop would refund the new recipe's inputs instead.
        for (int i = 0; i < prop->data.slotCrafter.slotCount; i++) {
            tryCollectSlotCrafterOutput(world, prop, i);
            trySetSlotCrafterInput(world, prop, i, false);
        }

        prop->data.slotCrafter.recipe = recipeIndex;
        // The slot count comes from the new recipe, so the loop above used the old recipe's count.
        prop->data.slotCrafter.slotCount = recipe.slotsAvailable;
    }

    /// <summary>
    /// Collectors are gated by collectorActive. Every other slot crafter is gated by its first node
    /// alone.
    /// </summary>
    public static unsafe bool slotCrafterNodesSatisfied(World world, Prop* prop) {
        // Collector gates on the linked Scrubber being active.
        if (prop->prototypeId == PropPrototypeId.Collector) return collectorActive(world, prop);
        return world.get(prop->getNode(0))->satisfied;
    }

    // Lookup of a Collector's linked Scrubber via the serialized position. Null if unlinked or the Scrubber was demolished.
    public static unsafe Prop* findLinkedScrubber(World world, Prop* collector) {
        // Finds the link by position: returns the first allocated Scrubber whose position equals
        // the stored one.
        if (!collector->data.slotCrafter.scrubberLinked) return null;
        Vec3f target = collector->data.slotCrafter.linkedScrubberPos;
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated || p->prototypeId != PropPrototypeId.Scrubber) continue;
            // INTENTIONAL float equality: matching exact placement position to relink after load.
            if (p->position == target) return p;
        }
        return null;
    }

    // Active once every one of this Scrubber's input fluids is delivering.
    public static unsafe bool scrubberActive(World world, Prop* scrubber) {
        // Only the Scrubber's first node is checked.
        return NodeLogic.ownInputsSatisfied(world, world.get(scrubber->getNode(0)));
    }

    // Collector crafts only while wired AND its linked Scrubber's circuit is active.
    public static unsafe bool collectorActive(World world, Prop* collector) {
        // The checks run in order and stop early, so an unlinked Collector never has its nodes
        // read.
        Prop* scrubber = findLinkedScrubber(world, collector);
        return scrubber != null && NodeLogic.ownInputsSatisfied(world, world.get(collector->getNode(0))) && scrubberActive(world, scrubber);
    }

    // Live collector population. Linear scan over props.
    public static unsafe int countActiveCollectors(World world) {
        // Counts every allocated Collector for which collectorActive holds, by scanning all props.
        int n = 0;
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated || p->prototypeId != PropPrototypeId.Collector) continue;
            if (collectorActive(world, p)) n++;
        }
        return n;
    }

    // Implant reclaimer is active when both upgrades are in and every node is satisfied.
    public static unsafe bool implantReclaimerActive(World world, Prop* reclaimer) {
        // Needs both upgrade slots and every one of the reclaimer's nodes satisfied.
        if (!reclaimer->getUpgraded(0) || !reclaimer->getUpgraded(1)) return false;
        for (int n = 0; n < reclaimer->nodeCount; ++n) {
            if (!world.get(reclaimer->getNode(n))->satisfied) return false;
        }
        return true;
    }

    /// <summary>
    /// False as soon as any input point on any node has no connection. Output points are ignored.
    /// </summary>
    public static unsafe bool inputsConnected(World world, Prop* prop) {
        for (int n = 0; n < prop->nodeCount; ++n) {
            Node* node = world.get(prop->getNode(n));
            for (int p = 0; p < node->connectionPointCount; ++p) {
                ConnectionPoint* cp = world.get(node->getConnectionPoint(p));
                if (cp->connectionType == ConnectionPointType.Input && cp->connectedTo == null) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Example: offset 100, current tick 350, period 100 gives 250 elapsed, cycleIndex 2 and
    /// progress 0.5. A current tick at or before the offset counts as 0 elapsed.
    /// </summary>
    public static unsafe float implantReclaimerCycleProgress(World world, Prop* reclaimer, out ulong cycleIndex) {
        ulong offset = reclaimer->data.implantReclaimer.tickOffset;
        ulong elapsed = world.data.currentTick > offset ? world.data.currentTick - offset : 0;
        ulong period = Constants.implantReclaimerTicksPerHuman;
        cycleIndex = elapsed / period;
        return (float)(elapsed % period) / period;
    }

    /// <summary>
    /// Counts every allocated reclaimer for which implantReclaimerActive holds, by scanning all
    /// props.
    /// </summary>
    public static unsafe int countActiveImplantReclaimers(World world) {
        int count = 0;
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated || p->prototypeId != PropPrototypeId.ImplantReclaimer) continue;
            if (implantReclaimerActive(world, p)) count++;
        }
        return count;
    }

    // A reclaimer's node only carries flow while its build upgrade is in.
    public static unsafe bool nodeGateOpen(World world, Node* node) {
        // Closed only for an Implant Reclaimer without slot 0. Nodes of any other prop, or with no
        // resolvable owner, are open.
        Prop* owner = world.tryGet(node->owner);
        if (owner != null && owner->prototypeId == PropPrototypeId.ImplantReclaimer && !owner->getUpgraded(0)) return false;
        return true;
    }

    // Humans not yet wasted out of the total.
    public static ulong humansRemaining(World world) {
        // Subtracts without wrapping below zero: if more are wasted than on board, the result is
        // 0.
        ulong wasted = world.data.humansWasted;
        return wasted < Constants.humansOnBoard ? Constants.humansOnBoard - wasted : 0;
    }

    // CPS bonus from the collector's linked Scrubber distance — 1.0× when unlinked, scales toward 300× at far distance.
    public static unsafe float getCollectorSpeedMod(World world, Prop* collector) {
        // InverseLerp clamps distance to 0..1, so anything closer than the minimum gets the
        // minimum multiplier, and anything past the maximum gets the maximum multiplier.
        // getSlotCrafterCraftTime divides craft time by this value.
        Prop* scrubber = findLinkedScrubber(world, collector);
        if (scrubber == null) return 1.0f;

        Vector3 delta = collector->position - scrubber->position;
        float distance = delta.magnitude;

        float normalised = Mathf.InverseLerp(Constants.collectorMinDistance, Constants.collectorMaxDistance, distance);
        return Mathf.Lerp(Constants.collectorMinSpeedMod, Constants.collectorMaxSpeedMod, normalised);
    }

    // Unlink any Collector pointing at the given scrubber position. Called on demolish/move-out to drop dangling refs before the scrubber is gone.
    public static unsafe void unlinkCollectorsOfScrubberAt(World world, Vec3f scrubberPos) {
        // Clears every linked Collector whose stored position matches. dirty is set only when a
        // link is actually cleared.
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated || p->prototypeId != PropPrototypeId.Collector) continue;
            if (!p->data.slotCrafter.scrubberLinked) continue;
            // INTENTIONAL float equality: matching exact stored scrubber position to clear.
            if (p->data.slotCrafter.linkedScrubberPos != scrubberPos) continue;
            p->data.slotCrafter.scrubberLinked = false;
            world.data.dirty = true;
        }
    }

    // Commits a Collector→Scrubber link. Silent no-op when either side isn't the right prototype.
    public static unsafe void tryLinkCollector(World world, Prop* collector, Prop* scrubber) {
        // Clearing links at the scrubber first keeps at most one Collector per scrubber position.
        // This Collector's own earlier link is simply overwritten.
        if (collector->prototypeId != PropPrototypeId.Collector || scrubber->prototypeId != PropPrototypeId.Scrubber) return;
        unlinkCollectorsOfScrubberAt(world, scrubber->position); // one-to-one: kick any existing linker
        collector->data.slotCrafter.scrubberLinked = true;
        collector->data.slotCrafter.linkedScrubberPos = scrubber->position;
        world.data.dirty = true;
    }

    // Scrubber takes its downstream collectors' links with it, collector drops its own link.
    public static unsafe void unlinkForMove(World world, Prop* prop) {
        // Scrubber links are keyed by position, so a moved Scrubber would orphan its links. Both
        // ends are cleared before the move.
        if (prop->prototypeId == PropPrototypeId.Scrubber) {
            unlinkCollectorsOfScrubberAt(world, prop->position);
        } else if (prop->prototypeId == PropPrototypeId.Collector && prop->data.slotCrafter.scrubberLinked) {
            prop->data.slotCrafter.scrubberLinked = false;
            world.data.dirty = true;
        }
    }

    /// <summary>
    /// Consolidator pays out Obtainium and Sublimator pays out Slate. Both empty their store and go
    /// idle until rescheduled. The Vending Machine instead takes Obtainium from the player.
    /// </summary>
    public static unsafe void tryCollectItems(World world, Prop* prop) {
        switch (prop->prototypeId) {
            case PropPrototypeId.Consolidator:
                if (prop->data.itemMaker.storedCount == 0) return;
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, prop->data.itemMaker.storedCount);
                prop->data.itemMaker.storedCount = 0;
                // idle it until it is rescheduled
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                break;
            case PropPrototypeId.Sublimator:
                if (prop->data.itemMaker.storedCount == 0) return;
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Slate, prop->data.itemMaker.storedCount);
                prop->data.itemMaker.storedCount = 0;
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                break;
            case PropPrototypeId.VendingMachine: {
                // its StackInputSlot's insert: the player's Obtainium into it, up to maxInput
                int amount = Math.Min(prop->data.itemMaker.maxInput - prop->data.itemMaker.inputCount, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -amount);
                prop->data.itemMaker.inputCount += amount;
                break;
            }
        }
    }

    /// <summary>
    /// Grants amount × the item's stackMod of givenItem. The prop itself is left in place.
    /// </summary>
    public static unsafe void CollectCollectable(World world, Prop* prop) {
        world.data.inventory.adjustCount(prop->data.collectable.givenItem, InventoryItemPrototypes.instance[prop->data.collectable.givenItem].stackMod * prop->data.collectable.amount);
    }

    /// <summary>
    /// Returns true when the prop may be disintegrated, after granting its rewards, and false when
    /// the type is not handled or a required item is missing.
    /// </summary>
    public static unsafe bool tryDisintegrateJunk(World world, Prop* prop, AllocatorContext allocator) {
        switch (prop->prototypeId) {
            case PropPrototypeId.JunkObject:
                if (prop->data.junk.neededItem == InventoryItemPrototypeId.None) {
                    // The item is granted only when givenItem is above None in enum order.
                    if (prop->data.junk.givenItem > InventoryItemPrototypeId.None) {
                        world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                    }
                    return true;
                }
                else {
                    // With a required item, one unit is used up. Without one in inventory, the
                    // case breaks and returns false.
                    if (world.data.inventory.getCount(prop->data.junk.neededItem) > 0) {
                        world.data.inventory.adjustCount(prop->data.junk.neededItem, -1);
                        if (prop->data.junk.givenItem > InventoryItemPrototypeId.None) {
                            world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                        }
                        return true;
                    }
                }
                break;

            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
            case PropPrototypeId.RefreshableBox:
            case PropPrototypeId.RefreshableTank:
                // Pulls every part up to maxAmount. Parts whose collected bit is clear are skipped
                // inside tryCollectPart.
                for (int i = 0; i < prop->data.refreshable.maxAmount; i++) {
                    tryCollectPart(world, prop, index: i);
                }
                // Adds a flat 30 Obtainium and refunds the prototype's craft cost.
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 30);
                PropPrototype overheadLockerPrototype = PropPrototypes.instance[prop->prototypeId];
                world.data.inventory.adjustCount(overheadLockerPrototype.craftCostItemId, overheadLockerPrototype.craftCost);
                // Unless it occupies an area fluid source, a small source takes its place
                if (!world.areaFluidSourceOccupants.ContainsKey(prop->getHandleToSelf())) {
                    // Reads areaFluidSourceOccupants, so it depends on the last
                    // recalculateAreaFluidSourceAssignments. The replacement SourceSmall is
                    // allocated under the spectator player's context, at the same position, tilted
                    // -90 degrees about x, and set up like any new prop.
                    AllocatorContext museumAreaAllocatorContext = SystemSync.buildAllocatorContext(world, Constants.SPECTATOR_PLAYER_INDEX);
                    Prop* sourceSmall = world.get(world.props.allocate(museumAreaAllocatorContext));
                    Vector3 rotation = prop->eulerRotation.V3() + new Vector3(-90f, 0f, 0f);
                    sourceSmall->prototypeId = PropPrototypeId.SourceSmall;
                    sourceSmall->position = prop->position;
                    sourceSmall->eulerRotation = rotation.V3();
                    PropLogic.setupProp(world, sourceSmall, museumAreaAllocatorContext);
                }
                return true;

            case PropPrototypeId.AreaFluidSocketAether:
            case PropPrototypeId.AreaFluidSocketSpark:
            case PropPrototypeId.AreaFluidSocketFixFoamSmall:
            case PropPrototypeId.PlaceableLamp:
                // refund the socket's craft cost on disintegrate
                PropPrototype socketPrototype = PropPrototypes.instance[prop->prototypeId];
                world.data.inventory.adjustCount(socketPrototype.craftCostItemId, socketPrototype.craftCost);
                return true;

            case PropPrototypeId.BoxCrate:
            case PropPrototypeId.Locker:
                // Boxes and lockers each use up one DisintegratorCharge for 60 Obtainium. Without
                // a charge they return false.
                if (world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge) > 0) {
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.DisintegratorCharge, -1);
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 60);
                    return true;
                }
                break;
        }
        return false;
    }

    public static int getAvailableSubstrates(World world) {
        // Returns at most 1, however far points run past 1000.
        return world.data.goalData.researchPointsProduced >= 1000f ? 1 : 0;
    }

    /// <summary>
    /// Returns positive infinity when production is zero or below, for example when effort is under
    /// the minimum.
    /// </summary>
    public static double GetSecondsUntilNextSubstrate(World world) {
        float remaining = 1000f - world.data.goalData.researchPointsProduced;
        float producedPerSecond = calculateResearchPointsProducedPerSecond(world);
        if (producedPerSecond <= 0) return double.PositiveInfinity;
        return remaining / producedPerSecond;
    }

    /// <summary>
    /// Uses the same minimum as calculateEffortLerpAlpha, so halted matches a production rate of
    /// zero.
    /// </summary>
    public static bool IsSubstrateHalted(World world) {
        return calculateSubstrateEffort(world) < GetCurrentSubstrateBuildData(world).minEffort;
    }

    public static float GetNextSubstrateCompletion(World world) {
        // The fraction of the 1000-point target reached so far.
        return world.data.goalData.researchPointsProduced / 1000f;
    }

    // ______________ Helper funcs ______________

    public static unsafe void deleteProp(World world, Prop* prop) {
        // The research-built mark and the Scrubber links are cleared while the prop's fields are
        // still readable.
        PropHandle propHandle = prop->getHandleToSelf();

        if (prop->prototypeId == PropPrototypeId.ResearchNode) {
            // a deleted research node no longer counts as built
            world.data.researchNodesBuilt.setNodeBuilt(prop->data.researchNode.researchId, false);
        }
        if (prop->prototypeId == PropPrototypeId.Scrubber) {
            unlinkCollectorsOfScrubberAt(world, prop->position);
        }

        int nodeCount = prop->nodeCount;
        // Node handles are copied to the stack first, so the loop never reads the prop's own node
        // list while nodes are being removed.
        NodeHandle* nodeHandles = stackalloc NodeHandle[nodeCount];
        for (int n = 0; n < nodeCount; ++n) nodeHandles[n] = prop->getNode(n);
        for (int n = 0; n < nodeCount; ++n) {
            NodeHandle nodeHandle = nodeHandles[n];
            Node* node = world.tryGet(nodeHandle);
            if (node != null) {
                for (int p = 0; p < node->connectionPointCount; ++p) {
                    ConnectionPointHandle connectionPointHandle = node->getConnectionPoint(p);
                    ConnectionPoint* connectionPoint = world.get(connectionPointHandle);
                    // Passing this prop's handle stops disconnect from garbage-collecting the prop
                    // being deleted. Neighbouring spheres left with no connections are still
                    // collected.
                    PropLogic.disconnect(world, connectionPoint, propHandle);
                }
                NodeLogic.removeNode(world, nodeHandle);
            }
        }

        // The prop is freed only if its handle still resolves.
        if (world.tryGet(propHandle) != null) {
            world.free(propHandle);
        }
    }

    /// <summary>
    /// A rack reports each connection point's own position. Any other prop uses its centre for all
    /// its pipe ends.
    /// </summary>
    public static unsafe Vec3f pipeEndPosition(World world, ConnectionPoint* point) {
        Prop* prop = world.get(world.get(point->owner)->owner);
        if (!ConnectorRacks.isRack(prop->prototypeId)) return prop->position;
        return point->getPosition(world).V3();
    }

    /// <summary>
    /// Does nothing if the point has no live partner. Otherwise it unlinks, refunds Obtainium equal
    /// to the pipe length rounded up (3.2 units gives 4), then garbage-collects both owners unless
    /// one is the skip handle.
    /// </summary>
    public static unsafe void disconnect(World world, ConnectionPoint* point, PropHandle skipGarbageCollect = default(PropHandle)) {
        ConnectionPoint* other = world.tryGet(point->connectedTo);
        if (other != null) {
            NodeLogic.disconnect(world, point);

            Vec3f a = pipeEndPosition(world, point);
            Vec3f b = pipeEndPosition(world, other);
            int distance = (int)Math.Ceiling((a - b).magnitude);

            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, distance);

            // garbage collect intermediate pipe nodes
            PropHandle propHandlePoint = world.get(point->owner)->owner;
            PropHandle propHandleOther = world.get(other->owner)->owner;
            if (!propHandlePoint.Equals(skipGarbageCollect)) {
                garbageCollectUnusedIntermediatePipeNode(world, propHandlePoint);
            }
            if (!propHandleOther.Equals(skipGarbageCollect)) {
                garbageCollectUnusedIntermediatePipeNode(world, propHandleOther);
            }
        }
    }

    /// <summary>
    /// Deletes an IntermediatePipeSphere only when none of its points has a live partner. Through
    /// deleteProp and disconnect, this can remove a whole chain of orphaned spheres one after
    /// another.
    /// </summary>
    public static unsafe void garbageCollectUnusedIntermediatePipeNode(World world, PropHandle propHandle) {
        Prop* prop = world.tryGet(propHandle);
        if (prop == null || prop->prototypeId != PropPrototypeId.IntermediatePipeSphere) return;

        Node* node = world.get(prop->getNode(0));
        for (int i = 0; i < node->connectionPointCount; ++i) {
            ConnectionPointHandle cpHandle = node->getConnectionPoint(i);
            ConnectionPoint* cp = world.tryGet(world.get(cpHandle)->connectedTo);
            if (cp != null) {
                return; // still has a neighbor
            }
        }
        deleteProp(world, prop);
    }

    // ______________ Unpacker platform ______________

    internal static unsafe int calculateBoosterEffort(World world, Prop* platform) {
        // Sums boosters within UNPACKER_BOOSTER_MAX_DISTANCE, comparing squared distances. A
        // booster counts only if its first node is satisfied.
        int total = 0;
        float boosterRange = Constants.UNPACKER_BOOSTER_MAX_DISTANCE;
        float rangeSq = boosterRange * boosterRange;

        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated || prop->prototypeId != PropPrototypeId.UnpackerBooster) continue;

            float distSq = Vector3.SqrMagnitude(prop->position - platform->position);
            if (distSq > rangeSq) continue;
            // Only the nozzle is an input; its fluid sets the boost tier (upgrade doubles it).
            if (prop->nodeCount == 0) continue;
            Node* boosterNode = world.get(prop->getNode(0));
            if (!boosterNode->satisfied) continue;
            // Only the first input point is used: the loop breaks after it whether or not its
            // fluid is in the table.
            for (int ci = 0; ci < boosterNode->connectionPointCount; ++ci) {
                ConnectionPoint* cp = world.get(boosterNode->getConnectionPoint(ci));
                if (cp->connectionType != ConnectionPointType.Input) continue;
                if (!Constants.unpackerBoosterNodeValues.TryGetValue(cp->staticItemType, out FluidNodeValue nodeValue)) break;
                int value = nodeValue.value;
                // Example: fluid value 10, booster upgraded, nodes 1 and 2 satisfied gives 10 × 2
                // × 2 × 2 = 80. Platform slot 0 then turns a total of 80 into 120.
                if (prop->getUpgraded(0)) value *= 2;
                // Each further satisfied node (1 and 2) doubles the value again.
                if (prop->nodeCount > 1 && world.get(prop->getNode(1))->satisfied) value *= 2;
                if (prop->nodeCount > 2 && world.get(prop->getNode(2))->satisfied) value *= 2;
                total += value;
                break;
            }
        }
        // Platform upgrade slot 0 multiplies the summed booster effort by 1.5
        if (platform->getUpgraded(0)) total = (int)(total * 1.5f);
        return total;
    }

    /// <summary>
    /// Falls off hyperbolically from the minimum plus 46800: effort 0 adds 46800, effort equal to
    /// the falloff point adds 23400, and three times the falloff point adds 11700. It never goes
    /// below UNPACKER_CYCLE_LENGTH_MIN.
    /// </summary>
    internal static int calculateUnpackerCycleLength(int effort) {
        float range = 46800f;
        float falloffPoint = Constants.UNPACKER_EFFORT_TO_REACH_50_PERCENT;
        return Constants.UNPACKER_CYCLE_LENGTH_MIN +
            (int)(range * falloffPoint / (effort + falloffPoint));
    }

    // Returns -1 when effort is below the level's minimum (signals slowdown).
    // Otherwise interpolates linearly from longestTime down to shortestTime as effort climbs to effortCap.
    public static int calculateAccessServerCycleLength(AccessServerLevelConfig config, int effort) {
        // Example: min 100, cap 300, effort 200 gives alpha 0.5, so the result is halfway between
        // longestTime and shortestTime, truncated to an int.
        float alpha = calculateEffortLerpAlpha(effort, config.minEffort, config.effortCap);
        if (alpha < 0) return -1;
        return (int)Mathf.Lerp(config.longestTime, config.shortestTime, alpha);
    }

    // Sums the fluid "node value" of all active decrypters currently feeding the given upgraded access server.
    // A decrypter contributes only if it is routed to that server and its first node is satisfied.
    public static unsafe int calculateDecrypterEffort(World world, Prop* accessServer) {
        // Relies on decrypterToServerMap from recalculateDecrypterAssignments. A server without
        // upgrade slot 0 gets 0.
        int total = 0;
        PropHandle serverHandle = accessServer->getHandleToSelf();

        if (!accessServer->getUpgraded(0)) {
            return 0;
        }

        foreach (var kv in world.decrypterToServerMap) {
            if (kv.Value != serverHandle) continue;
            Prop* decrypter = world.tryGet(kv.Key);
            if (decrypter == null || decrypter->nodeCount == 0) continue;
            Node* decNode = world.get(decrypter->getNode(0));
            if (!decNode->satisfied) continue;

            ConnectionPoint* inputPoint = null;
            // Takes the first input point on the decrypter's first node. Its fluid sets the value,
            // and fluids missing from the table add nothing.
            for (int ci = 0; ci < decNode->connectionPointCount; ci++) {
                ConnectionPoint* cp = world.get(decNode->getConnectionPoint(ci));
                if (cp->connectionType == ConnectionPointType.Input) { inputPoint = cp; break; }
            }
            if (inputPoint == null) continue;

            if (!Constants.decrypterNodeValues.TryGetValue(inputPoint->staticItemType, out FluidNodeValue nodeValue)) continue;
            int value = nodeValue.value;
            if (decrypter->getUpgraded(0)) value *= 2;
            total += value;
        }

        return total;
    }

    /// <summary>
    /// Example: lastCycleLength 600 with 150 ticks left gives 0.75. Returns 0 when unscheduled or
    /// when there is no positive cycle length.
    /// </summary>
    public static unsafe float GetAccessServerCompletion(World world, Prop* accessServer) {
        if (accessServer->data.accessServer.nextLevelUpTick == ulong.MaxValue) return 0f;
        if (accessServer->data.accessServer.lastCycleLength <= 0) return 0f;
        ulong nextTick = accessServer->data.accessServer.nextLevelUpTick;
        ulong remaining = nextTick > world.data.currentTick ? nextTick - world.data.currentTick : 0UL;
        return 1.0f - Mathf.Clamp01((float)remaining / accessServer->data.accessServer.lastCycleLength);
    }

    public static unsafe double GetSecondsUntilNextAccessLevel(World world, Prop* accessServer) {
        if (accessServer->data.accessServer.nextLevelUpTick == ulong.MaxValue) return double.PositiveInfinity;
        ulong nextTick = accessServer->data.accessServer.nextLevelUpTick;
        ulong remaining = nextTick > world.data.currentTick ? nextTick - world.data.currentTick : 0UL;
        // Divides the remaining ticks by 60 to get seconds. Unscheduled servers get positive
        // infinity.
        return remaining / 60.0;
    }

    public static unsafe bool IsAccessServerHalted(World world, Prop* accessServer) {
        SectorId sector = accessServer->data.accessServer.sector;
        int level = world.getSectorAccessLevel(sector);
        // Level 7 or higher never counts as halted, and the level config lookup is skipped.
        if (level >= 7) return false;
        AccessServerLevelConfig config = Constants.accessServerLevelConfigs[(int)sector][level];
        return calculateDecrypterEffort(world, accessServer) < config.minEffort;
    }

    // ______________ Decrypter ↔ Access Server assignments ______________

    public static unsafe void recalculateDecrypterAssignments(World world) {
        // Each decrypter goes to its nearest access server by squared distance. The strict
        // less-than keeps the earlier server on a tie.
        world.decrypterToServerMap.Clear();

        List<PropHandle> serverHandles = new List<PropHandle>();
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (p->slabHeader.allocated && p->prototypeId == PropPrototypeId.AccessServer) {
                serverHandles.Add(p->getHandleToSelf());
            }
        }

        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated || p->prototypeId != PropPrototypeId.Decrypter) continue;

            double minDist = double.MaxValue;
            PropHandle closest = PropHandle.Null;
            foreach (PropHandle serverHandle in serverHandles) {
                Prop* server = world.tryGet(serverHandle);
                if (server == null) continue;
                Vector3 delta = server->position - p->position;
                double dist = Vector3.SqrMagnitude(delta);
                if (dist < minDist) {
                    minDist = dist;
                    closest = serverHandle;
                }
            }

            if (closest != null) {
                world.decrypterToServerMap[p->getHandleToSelf()] = closest;
            }
        }
    }

    // ______________ Fridge zone ↔ class-4/5 assignments ______________

    // Box test: inverse rotation to local space, abs against half-extents.
    public static unsafe bool FridgeZoneContainsPoint(Prop* zone, Vector3 worldPoint) {
        // Example: a zone rotated 90 degrees about y with half-extents (1, 1, 4) holds a point 3
        // units along world x from its centre, because that offset maps onto the local z axis.
        Vector3 local = Quaternion.Inverse(Quaternion.Euler(zone->data.fridgeZone.boxRotation)) * (worldPoint - zone->data.fridgeZone.worldCenter);
        Vec3f half = zone->data.fridgeZone.halfExtents;
        return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
    }

    /// <summary>
    /// Rebuilds the zone list and gives each prop whose placement needs cold the first containing
    /// zone in slab order. Where zones overlap, the earliest zone wins.
    /// </summary>
    public static unsafe void recalculateFridgeZoneAssignments(World world) {
        world.fridgeZones.Clear();
        world.coldNeederToZoneMap.Clear();

        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (p->slabHeader.allocated && p->prototypeId == PropPrototypeId.FridgeZone) {
                world.fridgeZones.Add(p->getHandleToSelf());
            }
        }

        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated) continue;
            if (!Constants.propPlacementSettings.TryGetValue(p->prototypeId, out PropPlacementSettings placement) || !placement.needsCold) continue;

            foreach (PropHandle zoneHandle in world.fridgeZones) {
                Prop* zone = world.tryGet(zoneHandle);
                if (zone == null) continue;
                if (!FridgeZoneContainsPoint(zone, p->position)) continue;
                world.coldNeederToZoneMap[p->getHandleToSelf()] = zoneHandle;
                break;
            }
        }
    }

    // False if the point is in no zone.
    public static unsafe bool TryGetFridgeZoneAt(World world, Vector3 worldPoint, out PropHandle zoneHandle) {
        // Returns the first containing zone in list order, the same pick
        // recalculateFridgeZoneAssignments makes.
        foreach (PropHandle handle in world.fridgeZones) {
            Prop* zone = world.tryGet(handle);
            if (zone == null) continue;
            if (!FridgeZoneContainsPoint(zone, worldPoint)) continue;
            zoneHandle = handle;
            return true;
        }
        zoneHandle = PropHandle.Null;
        return false;
    }

    // a zone's slots: 2 base + the zone's capacity bonus + satisfied cold boosters in it.
    public static unsafe int GetFridgeZoneCapacity(World world, PropHandle zoneHandle) {
        // Cold boosters count only if coldNeederToZoneMap holds them, so their placement must be
        // marked as needing cold. Each one must also have its first node satisfied.
        int capacity = Constants.fridgeZoneBaseCapacity;
        Prop* zone = world.tryGet(zoneHandle);
        if (zone != null) capacity += zone->data.fridgeZone.capacityBonus;
        foreach (KeyValuePair<PropHandle, PropHandle> kv in world.coldNeederToZoneMap) {
            if (!kv.Value.Equals(zoneHandle)) continue;
            Prop* feeder = world.tryGet(kv.Key);
            if (feeder != null && feeder->prototypeId == PropPrototypeId.ColdBooster && world.get(feeder->getNode(0))->satisfied) {
                capacity += Constants.fridgeZoneColdBoosterCapacityBonus;
            }
        }
        return capacity;
    }

    // capacity-using needers in the zone (exclude so a re-check of its own spot holds its slot).
    public static unsafe int GetFridgeZoneOccupancy(World world, PropHandle zoneHandle, PropHandle exclude = default) {
        // Counts only props whose placement uses cold capacity, so a needer that takes no slot
        // never fills a zone.
        int count = 0;
        foreach (KeyValuePair<PropHandle, PropHandle> kv in world.coldNeederToZoneMap) {
            if (!kv.Value.Equals(zoneHandle)) continue;
            if (kv.Key.Equals(exclude)) continue;
            Prop* prop = world.tryGet(kv.Key);
            if (prop != null && Constants.propPlacementSettings.TryGetValue(prop->prototypeId, out PropPlacementSettings placement) && placement.usesColdCapacity) {
                count++;
            }
        }
        return count;
    }

    public static bool CanPlaceNeedsCold(World world, Vector3 worldPoint, PropHandle excludeSelf, bool usesCapacity, out string reason) {
        if (!TryGetFridgeZoneAt(world, worldPoint, out PropHandle zoneHandle)) {
            reason = "Must be placed in a Fridge Zone";
            return false;
        }
        // Excluding the prop itself lets one re-checked in its own zone keep its slot. Example:
        // capacity 2 with 2 others already present means the zone is full.
        if (usesCapacity && GetFridgeZoneOccupancy(world, zoneHandle, excludeSelf) >= GetFridgeZoneCapacity(world, zoneHandle)) {
            reason = "Fridge Zone is full";
            return false;
        }
        reason = "";
        return true;
    }

    // ______________ Fluid source ↔ machine assignments (capacity) ______________

    // Per consumer: nearest in-range source of its anchor kind wins.
    public static unsafe void recalculateAreaFluidSourceAssignments(World world) {
        // Consumers come from placement settings with a capacity-using anchor, or else from the
        // fixed-consumer table. Each one goes to the nearest source of its anchor kind within
        // maxDistance, comparing squared distances.
        world.areaFluidSources.Clear();
        world.areaFluidSourceOccupants.Clear();

        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated) continue;
            if (p->prototypeId == PropPrototypeId.AreaFluidSourceAether ||
                p->prototypeId == PropPrototypeId.AreaFluidSourceSpark ||
                p->prototypeId == PropPrototypeId.AreaFluidSourceFixFoamSmall) {
                world.areaFluidSources.Add(p->getHandleToSelf());
            }
        }

        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated) continue;

            PropPrototypeId anchorId = PropPrototypeId.None;
            float maxDistance = 0f;
            if (Constants.propPlacementSettings.TryGetValue(p->prototypeId, out PropPlacementSettings placement) && placement.anchorUsesCapacity && placement.anchorId != PropPrototypeId.None) {
                anchorId = placement.anchorId;
                maxDistance = placement.anchorMaxDistance;
            } else if (Constants.areaFluidSourceFixedConsumers.TryGetValue(p->prototypeId, out var fixedConsumer)) {
                anchorId = fixedConsumer.Item1;
                maxDistance = fixedConsumer.Item2;
            } else {
                continue;
            }

            double minDist = double.MaxValue;
            PropHandle closest = PropHandle.Null;
            foreach (PropHandle sourceHandle in world.areaFluidSources) {
                Prop* source = world.tryGet(sourceHandle);
                if (source == null || source->prototypeId != anchorId) continue;
                double dist = Vector3.SqrMagnitude(source->position - p->position);
                // A source beyond range is never chosen, so a consumer with none in range gets no
                // entry.
                if (dist > (double)maxDistance * maxDistance) continue; // out-of-range = unanchored
                if (dist < minDist) {
                    minDist = dist;
                    closest = sourceHandle;
                }
            }

            if (closest != null) {
                world.areaFluidSourceOccupants[p->getHandleToSelf()] = closest;
            }
        }
    }

    /// <summary>
    /// Base capacity plus each bonus whose research is unlocked. A handle that no longer resolves
    /// gives 0.
    /// </summary>
    public static unsafe int GetAreaFluidSourceCapacity(World world, PropHandle sourceHandle) {
        Prop* source = world.tryGet(sourceHandle);
        if (source == null) return 0;
        int capacity = source->data.areaFluidSource.baseCapacity;
        if (Constants.areaFluidSourceCapacityBonuses.TryGetValue(source->prototypeId, out var bonuses)) {
            foreach (var bonus in bonuses) {
                if (world.data.researchData.getUnlocked(bonus.Item1)) capacity += bonus.Item2;
            }
        }
        return capacity;
    }

    /// <summary>
    /// Counts consumers tied to this source, leaving out the excluded handle.
    /// </summary>
    public static int GetAreaFluidSourceOccupancy(World world, PropHandle sourceHandle, PropHandle exclude = default) {
        int count = 0;
        foreach (KeyValuePair<PropHandle, PropHandle> kv in world.areaFluidSourceOccupants) {
            if (!kv.Value.Equals(sourceHandle)) continue;
            if (kv.Key.Equals(exclude)) continue;
            count++;
        }
        return count;
    }

    // ______________ Slot crafter ______________

    static unsafe SlotCrafterRecipe? getSlotCrafterRecipe(Prop* prop, int recipeIndex) {
        // Returns null when the prototype has no recipe list or the index is out of range,
        // including the -1 that setupProp writes.
        if (!Constants.slotCrafterRecipes.TryGetValue(prop->prototypeId, out List<SlotCrafterRecipe>? recipes)) return null;
        if (recipeIndex < 0 || recipeIndex >= recipes.Count) return null;
        return recipes[recipeIndex];
    }

    /// <summary>
    /// Reads the recipe index stored on the prop.
    /// </summary>
    static unsafe SlotCrafterRecipe? getCurrentSlotCrafterRecipe(Prop* prop) {
        return getSlotCrafterRecipe(prop, prop->data.slotCrafter.recipe);
    }

    /// <summary>
    /// A Socket Station with a satisfied second node multiplies by socketStationBoostSpeedMod. A
    /// Collector divides by its distance multiplier, so craftTime 600 with a multiplier of 3
    /// becomes 200. Results are truncated to int.
    /// </summary>
    public static unsafe int getSlotCrafterCraftTime(World world, Prop* prop, SlotCrafterRecipe recipe) {
        // Socket Station half-time bonus
        if (prop->prototypeId == PropPrototypeId.SocketStation && prop->nodeCount > 1
                && world.get(prop->getNode(1))->satisfied) {
            return (int)(recipe.craftTime * Constants.socketStationBoostSpeedMod);
        }
        if (prop->prototypeId == PropPrototypeId.Collector) {
            return (int)(recipe.craftTime / getCollectorSpeedMod(world, prop));
        }
        return recipe.craftTime;
    }

    public static unsafe int getActiveSlotCrafterSlot(Prop* prop) {
        // An unscheduled crafter reports no active slot.
        if (prop->data.slotCrafter.nextMakeTick == ulong.MaxValue) return -1;
        // First slot with an input but no output yet
        for (int i = 0; i < prop->data.slotCrafter.slotCount; i++) {
            // The first slot in index order that is fed but not yet finished is the one in
            // progress.
            if (prop->data.slotCrafter.getInput(i) && !prop->data.slotCrafter.getOutput(i)) return i;
        }
        return -1;
    }

    // ______________ Unpacker platform ______________

    internal static unsafe Prop* findCrateInBounds(World world, Prop* platform) {
        // Moves each crate's offset into the platform's local frame before testing it against the
        // bounding box. The first crate found in slab order is returned.
        Quaternion inv = Quaternion.Inverse(Quaternion.Euler(platform->eulerRotation));
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated || p->prototypeId != PropPrototypeId.StackableCrate) continue;
            Vector3 delta = p->position - platform->position;
            Vector3 local = inv * delta;
            if (Math.Abs(local.x) <= Constants.UNPACKER_PLATFORM_BOUNDING_BOX.x &&
                Math.Abs(local.y) <= Constants.UNPACKER_PLATFORM_BOUNDING_BOX.y &&
                Math.Abs(local.z) <= Constants.UNPACKER_PLATFORM_BOUNDING_BOX.z) {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first outlet in slab order that has spare storage, is within range, and has a
    /// satisfied first node, or has no nodes.
    /// </summary>
    internal static unsafe Prop* findAvailableOutlet(World world, Prop* platform) {
        // outlet searches within 20 units (distance² = 400) of the platform
        const float maxDistSq = Constants.UNPACKER_OUTLET_MAX_DISTANCE * Constants.UNPACKER_OUTLET_MAX_DISTANCE;
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated || p->prototypeId != PropPrototypeId.UnpackerOutlet) continue;
            if (p->data.unpackerOutlet.currentStored >= p->data.unpackerOutlet.maxStored) continue;
            // Outlets whose node is not satisfied are unusable.
            if (p->nodeCount > 0 && !world.get(p->getNode(0))->satisfied) continue;
            Vector3 delta = p->position - platform->position;
            if (delta.sqrMagnitude > maxDistSq) continue;
            return p;
        }
        return null;
    }

    // ______________ Item makers ______________

    internal static unsafe void scheduleConsolidator(World world, Prop* prop, int count) {
        // Integer division runs before the 0.8 factor: count 7 gives 1800/7 = 257, then 205.6,
        // then 205. Count 1 gives 1440. The upgrade then scales by consolidatorSpeedUpgradeMod.
        if (count == 0) {
            prop->data.itemMaker.nextMakeTick = ulong.MaxValue; // idle while the count is zero
            return;
        }

        int makeTime = (int)(1800 / count * 0.8f);
        if (prop->getUpgraded(0)) makeTime = (int)(makeTime * Constants.consolidatorSpeedUpgradeMod);
        prop->data.itemMaker.nextMakeTick = (ulong)makeTime + world.data.currentTick;
    }

    /// <summary>
    /// Any nonzero count sets a fixed sublimatorTicksPerSlate delay, whatever its size. A zero
    /// count idles the machine.
    /// </summary>
    internal static unsafe void scheduleSublimator(World world, Prop* prop, int count) {
        prop->data.itemMaker.nextMakeTick = count == 0 ? ulong.MaxValue : Constants.sublimatorTicksPerSlate + world.data.currentTick;
    }
}
