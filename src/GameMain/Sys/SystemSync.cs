/*
 * Moves level content authored in the Unity scene into the simulation World and drives the world's
 * three syncers. Scene PropBehaviour objects become world props through convertPreplacedProp. It
 * copies per-prototype editor settings into prop data and then destroys the scene object.
 * LineRenderer-based pipe importers become chains of pipe spheres joined with NodeLogic.connect.
 * Chunk reloads delete props inside a LevelChunk's bounds and rebuild them from an inactive copy
 * of the chunk's prefab, using an allocator context seeded from existing per-player generations.
 * Each bulk path ends with removeDuplicateProps, so a prototype at one exact position is kept only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the prop, pipe and other-player syncers built from one World, plus the flag that tells the
/// first sync pass apart from later ones.
/// </summary>
public class SystemSync {
    /// <summary>
    /// World-unit distance constants; the fade-in value sits 10 below the fade-out value, so the
    /// two thresholds differ.
    /// </summary>
    public const float FADEOUT_DISTANCE = 150;
    public const float FADEIN_DISTANCE = 140;
    public const float COUNT_AS_NEW_PLACEMENT_DISTANCE = 50;

    /// <summary>
    /// Starts false, so the first sync() call passes true to the prop and pipe syncers; sync() sets
    /// it only after all three syncers have run.
    /// </summary>
    public bool initialSyncDone = false;

    public PropSyncer    propSyncer;
    public PipeSyncer    pipeSyncer;
    public OtherPlayerSyncer otherPlayerSyncer;

    public SystemSync(World world) {
        propSyncer = new PropSyncer(world);
        pipeSyncer = new PipeSyncer(world);
        otherPlayerSyncer = new OtherPlayerSyncer(world);
    }

    /// <summary>
    /// Runs props, then pipes, then other players on each call. Example: the first call passes true
    /// to both flagged syncers and every later call passes false; otherPlayerSyncer takes no such
    /// flag.
    /// </summary>
    public void sync() {
        propSyncer.sync(!initialSyncDone);
        pipeSyncer.sync(!initialSyncDone);
        otherPlayerSyncer.sync();
        initialSyncDone = true;
    }

    /// <summary>
    /// Steps run in a fixed order. Props are converted first so pipe ends can snap to their
    /// connection points. Duplicates are removed before any pipe is imported. Only then are
    /// SandboxStartState listeners and IAfterWorldLoad hooks given the finished world.
    /// </summary>
    public unsafe void movePropsFromSceneToSystem(World world) {
        // A fresh context whose player index is the spectator's, so every prop, node and
        // connection point allocated below carries that index.
        var allocatorContext = new AllocatorContext();
        allocatorContext.data.playerIndex = Constants.SPECTATOR_PLAYER_INDEX;
        world.data.goalData.researchPointsProduced = 1000f;

        // FindObjectsOfType returns only active objects, and convertPreplacedProp deactivates and
        // destroys each scene object it converts, so each scene prop is turned into a world prop
        // once.
        var trackProps = GameObject.FindObjectsOfType<PropBehaviour>();
        foreach (var preplacedProp in trackProps) {
            convertPreplacedProp(world, preplacedProp, allocatorContext);
        }

        // Duplicates are deleted before any pipe is imported, so the pipe snapping below works
        // against the deduplicated props.
        removeDuplicateProps(world);

        var pipes = GameObject.FindObjectsOfType<LineToPipeImporter>();
        foreach (var pipe in pipes) {
            var linerenderer = pipe.GetComponent<LineRenderer>();

            // Line positions are added to the importer's transform position only, so they act as
            // plain offsets; the importer's rotation and scale are not applied.
            var nodes = new Vector3[linerenderer.positionCount];
            linerenderer.GetPositions(nodes);

            // see if starting node can connect to an existing pipe
            ConnectionPointHandle previousOpenPoint = ConnectionPointHandle.Null;
            // The first position always looks for a free connection point within 0.1 units, so a
            // pipe drawn from an existing port joins it instead of starting with a new sphere.
            var startingPoint = findFreePointNear(pipe.transform.position + nodes[0]);
            if (startingPoint == ConnectionPointHandle.Null) {
                // make spheres for the starting nodes
                var prop = newSphere(world, pipe.transform.position + nodes[0], pipe.pipeType, allocatorContext);
                // Connection point 0 of the new start sphere becomes the open end that the next
                // segment connects to.
                previousOpenPoint = world.@get(prop->getNode(0))->getConnectionPoint(0);
            } else {
                previousOpenPoint = startingPoint;
            }

            // create the remaining nodes
            if (linerenderer.positionCount > 2) {
                // Interior positions 1 to count-2 each become a sphere. Its point 0 links back to
                // the previous open point, and its point 1 becomes the next open point. Example: 4
                // positions give spheres at nodes[1] and nodes[2], with nodes[0] and nodes[3]
                // handled as ends. With 2 positions this loop is skipped and the start joins the
                // end directly.
                for (int i = 1; i < linerenderer.positionCount - 1; i++) {
                    var prop = newSphere(world, pipe.transform.position + nodes[i], pipe.pipeType, allocatorContext);
                    var point = world.@get(prop->getNode(0))->getConnectionPoint(0);
                    NodeLogic.connect(world, previousOpenPoint, point);
                    previousOpenPoint = world.@get(prop->getNode(0))->getConnectionPoint(1);
                }
            }

            // see if end point can connect to an existing pipe
            var endPosition = pipe.transform.position + nodes[linerenderer.positionCount - 1];
            // Unlike the start, the end snaps to an existing free point only when snapEnd is set;
            // otherwise a new sphere always terminates the pipe.
            var endPointFinal = pipe.snapEnd
                ? findFreePointNear(endPosition)
                : ConnectionPointHandle.Null;
            if (endPointFinal != ConnectionPointHandle.Null) {
                NodeLogic.connect(world, previousOpenPoint, endPointFinal);
            } else {
                var prop = newSphere(world, endPosition, pipe.pipeType, allocatorContext);
                var point = world.@get(prop->getNode(0))->getConnectionPoint(0);
                NodeLogic.connect(world, previousOpenPoint, point);
            }

            // The importer object is destroyed once its geometry is in the world; Unity defers the
            // actual destruction to the end of the frame.
            GameObject.Destroy(pipe.gameObject);
        }

        // Listeners run after all props and pipes exist, so each apply call sees the complete
        // imported world.
        var listeners = GameObject.FindObjectsOfType<SandboxStartState>();
        foreach (var listener in listeners) {
            listener.apply(world);
        }

        // Runs last, after props, pipes and listener changes are all in place.
        IAfterWorldLoad.RunAll(world);

        // Scans every connection-point slab for an allocated point with nothing connected that
        // lies within 0.1 units of target. If several match, the highest slab index wins, because
        // found is overwritten on each hit. No match returns ConnectionPointHandle.Null, which the
        // callers above treat as a cue to create a sphere.
        ConnectionPointHandle findFreePointNear(Vec3f target) {
            ConnectionPointHandle found = ConnectionPointHandle.Null;
            for (int i = 0; i < world.connectionPoints.slabs.size; i++) {
                var point = world.connectionPoints.slabs.@get(i);
                if (point->slabHeader.allocated && point->connectedTo == null) {
                    Vec3f pos = point->getPosition(world);
                    var dist = (target - pos).magnitude;
                    if (dist < 0.1f) {
                        found = point->getHandleToSelf();
                    }
                }
            }
            return found;
        }
    }

    /// <summary>
    /// Allocates a prop with the given context, copies position and rotation, lets setupProp build
    /// its nodes and default data, then overlays per-prototype editor values. setupProp has to come
    /// first because several cases read nodes or connection points it creates. The scene object is
    /// deactivated and destroyed at the end, so callers must not use preplacedProp afterwards.
    /// </summary>
    public static unsafe Prop* convertPreplacedProp(World world, PropBehaviour preplacedProp, AllocatorContext allocator) {
        var prop = world.@get(world.props.allocate(allocator));
        prop->prototypeId = preplacedProp.PropPrototypeId;
        prop->position = preplacedProp.transform.position;
        prop->eulerRotation = preplacedProp.transform.eulerAngles;
        PropLogic.setupProp(world, prop, allocator);
        switch (prop->prototypeId) {
            // All three parts of this panel start uncollected.
            case PropPrototypeId.HabPanel7: {
                prop->data.multiPart.setCollected(0, false);
                prop->data.multiPart.setCollected( 1, false);
                prop->data.multiPart.setCollected(2, false);
                break;
            }
            case PropPrototypeId.CollectableLocker: {
                StableRandom.GetStableRandom(prop->position, 4, 1);
                // itemToKeep is derived from the prop's position, so the same placement yields the
                // same choice on every load.
                int itemToKeep = StableRandom.GetStableRange(prop->position, 1, 5, true);
                prop->data.multiPart.setCollected( 0, false); // empty lockers get removed from scene
                prop->data.multiPart.setCollected( 1, false); // empty lockers get removed from scene
                // Parts 2 to 4 are marked collected except the one equal to itemToKeep. Example:
                // itemToKeep 3 leaves part 3 uncollected and marks parts 2 and 4; a value outside
                // 2 to 4 would leave all three marked.
                for (int i = 2; i < 5; i += 1) {
                    prop->data.multiPart.setCollected(i, i != itemToKeep); // make all items but the chosen one collected
                }
                break;
            }
            case PropPrototypeId.CollectableCanisterCrate: {
                // generating the integers may be a bit wasteful but it makes the the opening animation consistent
                int[] intToKeep = StableRandom.GetStableRandom(prop->position, 6);
                prop->data.multiPart.setCollected( 0, false); // no centerpiece for canister crate
                for(int i = 1; i < 6; i += 1) {
                    // Part i reads the position-seeded value at index i-1, and a value below 50
                    // marks it collected. Example: values 10, 70, 49, 50, 99 mark parts 1 and 3
                    // collected and leave parts 2, 4 and 5 as they are.
                    prop->data.multiPart.setCollected( i, intToKeep[i-1] < 50); // 50% chance to keep each spawned item
                }
                break;
            }
            case PropPrototypeId.CollectableWorkshopTable: {
                // generating the integers may be a bit wasteful but it makes the the opening animation consistent
                int itemToKeep = StableRandom.GetStableRange(prop->position, 1, 6, true);
                prop->data.multiPart.setCollected( 0, false); // workshop tables don't have a centerpiece, make the part not already collected
                // Parts 1 to 6 are marked collected except the one equal to itemToKeep. Example:
                // itemToKeep 4 leaves only part 4 uncollected.
                for (int i = 1; i < 7; i += 1) {
                    prop->data.multiPart.setCollected(i, i != itemToKeep); // keep only one of the 6 items
                }
                break;
            }
            case PropPrototypeId.PipePassThrough: {
                var passthrough = preplacedProp.GetComponent<PipePassThroughBehaviour>();
                // The far end's world position and forward vector are copied now, because the
                // scene object holding them is destroyed at the end of this method.
                prop->data.passthrough.farPos = passthrough.end.transform.position;
                prop->data.passthrough.farForward = passthrough.end.transform.forward;
                break;
            }
            case PropPrototypeId.FridgeZone: {
                var behavior = preplacedProp.GetComponent<FridgeZoneBehavior>();
                // The box comes from boundsObject when it is set, falling back to the prop's own
                // object.
                var boundsGO = behavior.boundsObject != null ? behavior.boundsObject : preplacedProp.gameObject;
                var collider = boundsGO.GetComponent<BoxCollider>();
                SUtil.ReleaseAssert(collider != null,
                    "FridgeZone at " + prop->position + " has no BoxCollider on " + boundsGO.name);
                var xform = boundsGO.transform;
                // TransformPoint maps the collider's local center to world space, applying the
                // object's position, rotation and scale.
                prop->data.fridgeZone.worldCenter = xform.TransformPoint(collider.center);
                prop->data.fridgeZone.boxRotation = xform.eulerAngles;
                // Half extents scale the collider size by the bounds object's lossy scale and
                // halve it. Example: size (2, 4, 2) with lossyScale (1, 0.5, 3) gives (1, 1, 3).
                prop->data.fridgeZone.halfExtents = Vector3.Scale(collider.size, xform.lossyScale) * 0.5f;
                prop->data.fridgeZone.capacityBonus = behavior.editorOnly_capacityBonus;
                break;
            }
            case PropPrototypeId.AreaFluidSourceAether:
            case PropPrototypeId.AreaFluidSourceSpark:
            case PropPrototypeId.AreaFluidSourceFixFoamSmall: {
                var behavior = preplacedProp.GetComponent<AreaFluidSourceBehaviour>();
                prop->data.areaFluidSource.baseCapacity = behavior.editorOnly_baseCapacity;
                break;
            }
            case PropPrototypeId.DoorSingleItem:
            case PropPrototypeId.DoorMaint:
            case PropPrototypeId.DoorGarageItem:
            case PropPrototypeId.DoorHatch:
            case PropPrototypeId.MassiveDoor:
            case PropPrototypeId.DoorSingleGlass:
            case PropPrototypeId.DoorTriplePanel:
            case PropPrototypeId.MaintLock: {
                var door = preplacedProp.GetComponent<DoorBehaviour>();
                prop->data.door.sector = door._editorOnlySector;
                prop->data.door.accessLevel = door._editorOnlyAccessLevel;
                prop->data.door.requiredItem = door._editorOnlyRequiredItem;
                prop->data.door.doorOpen = door._editorOnlyDoorStartsOpen;
                // A panel is recorded only when its entry exists, is non-null and is active;
                // otherwise that panel's fields keep what setupProp left. Positions and rotations
                // are stored in the panel's local space.
                if (door.panelObjects != null) {
                    // the convention is index 0 is panel 1, index 1 is panel 2.
                    if (door.panelObjects.Length > 0 && door.panelObjects[0] != null && door.panelObjects[0].activeSelf) {
                        prop->data.door.panel1Active = true;
                        prop->data.door.panel1Pos = door.panelObjects[0].transform.localPosition;
                        prop->data.door.panel1Rot = door.panelObjects[0].transform.localEulerAngles;
                    }
                    if (door.panelObjects.Length > 1 && door.panelObjects[1] != null && door.panelObjects[1].activeSelf) {
                        prop->data.door.panel2Active = true;
                        prop->data.door.panel2Pos = door.panelObjects[1].transform.localPosition;
                        prop->data.door.panel2Rot = door.panelObjects[1].transform.localEulerAngles;
                    }
                }
                break;
            }
            case PropPrototypeId.FloatingPlatform: {
                // The size check keeps FloatingPlatformExtraData no larger than DoorExtraData; the
                // assertion message ties a larger struct to a changed save layout.
                SUtil.ReleaseAssert(sizeof(FloatingPlatformExtraData) <= sizeof(DoorExtraData),
                    "FloatingPlatformExtraData grew past DoorExtraData; save layout would change");
                var platform = preplacedProp.GetComponent<FloatingPlatformBehaviour>();
                // Both targetObject and platform must be assigned; lockedPos is taken from
                // targetObject's world position.
                SUtil.ReleaseAssert(platform.targetObject != null,
                    "FloatingPlatform at " + prop->position + " has no targetObject set");
                SUtil.ReleaseAssert(platform.platform != null,
                    "FloatingPlatform at " + prop->position + " has no platform set");
                prop->data.floatingPlatform.lockedPos = platform.targetObject.transform.position;
                prop->data.floatingPlatform.duration       = platform._editorOnlyDuration;
                prop->data.floatingPlatform.platformLocked = platform._editorOnlyStartsLocked;
                // The control panel is recorded only when it is assigned and active; its transform
                // is stored in local space.
                if (platform.controlPanel != null && platform.controlPanel.activeSelf) {
                    prop->data.floatingPlatform.panelActive = true;
                    prop->data.floatingPlatform.panelPos = platform.controlPanel.transform.localPosition;
                    prop->data.floatingPlatform.panelRot = platform.controlPanel.transform.localEulerAngles;
                }
                break;
            }
            case PropPrototypeId.LightBridgeController: {
                // Same size guard as FloatingPlatform: LightBridgeControllerExtraData must not
                // exceed DoorExtraData.
                SUtil.ReleaseAssert(sizeof(LightBridgeControllerExtraData) <= sizeof(DoorExtraData),
                    "LightBridgeControllerExtraData grew past DoorExtraData; save layout would change");
                var lbc = preplacedProp.GetComponent<LightBridgeControllerBehaviour>();
                SUtil.ReleaseAssert(lbc._editorOnlyBridge != null,
                    "LightBridgeController at " + prop->position + " has no bridge set");
                prop->data.lightBridgeController.bridgePos   = lbc._editorOnlyBridge.transform.position;
                prop->data.lightBridgeController.sector      = lbc._editorOnlySector;
                prop->data.lightBridgeController.accessLevel = lbc._editorOnlyAccessLevel;
                prop->data.lightBridgeController.active      = lbc._editorOnlyStartsActive;
                break;
            }
            case PropPrototypeId.DataPanel: {
                var dataPanel = preplacedProp.GetComponent<DataPanelBehaviour>();
                prop->data.dataPanel.researchId1 = dataPanel._editorOnly_researchId1;
                prop->data.dataPanel.researchId2 = dataPanel._editorOnly_researchId2;
                prop->data.dataPanel.researchId3 = dataPanel._editorOnly_researchId3;
                break;
            }
            case PropPrototypeId.Workshop: {
                var workshop = preplacedProp.GetComponent<WorkshopBehaviour>();
                // A zero builtHere value fails the assertion, so each Workshop placed in the scene
                // needs its value set.
                SUtil.ReleaseAssert(workshop._editorOnly_builtHere != 0,
                    "Workshop at " + prop->position + " has no _editorOnly_builtHere set");
                prop->data.workshop.builtHere1 = workshop._editorOnly_builtHere;
                break;
            }
            case PropPrototypeId.WorkshopDouble: {
                var ws = preplacedProp.GetComponent<WorkshopDoubleBehaviour>();
                // Both slots of a double workshop must be non-zero; they fill builtHere1 and
                // builtHere2 of the same workshop data used by the single version.
                SUtil.ReleaseAssert(ws._editorOnly_builtHere1 != 0,
                    "WorkshopDouble at " + prop->position + " has no _editorOnly_builtHere1 set");
                SUtil.ReleaseAssert(ws._editorOnly_builtHere2 != 0,
                    "WorkshopDouble at " + prop->position + " has no _editorOnly_builtHere2 set");
                prop->data.workshop.builtHere1 = ws._editorOnly_builtHere1;
                prop->data.workshop.builtHere2 = ws._editorOnly_builtHere2;
                break;
            }
            case PropPrototypeId.StackableCrate: {
                var crate = preplacedProp.GetComponent<StackableCrateBehaviour>();
                // The cast keeps only the low byte, so the stored size spans 0 to 255; for
                // example, 300 would become 44.
                prop->data.stackable.stackSize = (byte)crate._editorOnlyStartingStackSize;
                break;
            }
            case PropPrototypeId.BrokenPipe: {
                var broken = preplacedProp.GetComponent<BrokenPipeBehaviour>();
                prop->data.junk.meshIndex = broken.meshIndex;
                break;
            }
            case PropPrototypeId.SourceMulti: {
                var sourceMulti = preplacedProp.GetComponent<SourceMultiBehaviour>();
                var node = world.@get(prop->getNode(0));
                // Every connection point on the prop's first node gets the same static item type.
                for (int i = 0; i < node->connectionPointCount; i++) {
                    world.@get(node->getConnectionPoint(i))->setStaticItemType(world, sourceMulti.editorOnly_fluidType);
                }
                break;
            }
            case PropPrototypeId.SourceSpark:
            case PropPrototypeId.SourceMultiOperations: {
                var multiSource = preplacedProp.GetComponent<MultiSourceBehaviour>();
                // Each active source marks its part as both collected and upgraded; an inactive
                // source leaves both states as setupProp set them.
                if (multiSource.editorOnly_firstSourceActive) {
                    prop->data.multiPart.setCollected(0, true);
                    prop->setUpgraded(0, true);
                }
                if (multiSource.editorOnly_secondSourceActive) {
                    prop->data.multiPart.setCollected(1, true);
                    prop->setUpgraded(1, true);
                }
                break;
            }
            case PropPrototypeId.SourceSmall: {
                var sourceSmall = preplacedProp.GetComponent<SourceSmallBehaviour>();
                var node = world.@get(prop->getNode(0));
                // Only connection point 0 of the first node receives the fluid type.
                world.@get(node->getConnectionPoint(0))->setStaticItemType(world, sourceSmall.editorOnly_fluidType);
                break;
            }
            case PropPrototypeId.SourceSingle: {
                var sourceSingle = preplacedProp.GetComponent<SourceSingleBehaviour>();
                var node = world.@get(prop->getNode(0));
                world.@get(node->getConnectionPoint(0))->setStaticItemType(world, sourceSingle.editorOnly_fluidType);
                break;
            }
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack: {
                var refreshable = preplacedProp.GetComponent<RefreshableLootBehavior>();
                prop->data.refreshable.maxAmount = refreshable.editorOnly_maxAmount;
                prop->data.refreshable.givenItem = refreshable.editorOnly_itemGiven;
                prop->data.refreshable.amountPerPull = refreshable.editorOnly_amountPerPull;
                prop->data.refreshable.requiredId = refreshable.editorOnly_requiredId;
                // With maxAmount 4, slots 0 to 3 are set; a maxAmount of 0 sets none.
                for (int i = 0; i < prop->data.refreshable.maxAmount; i += 1) {
                    prop->data.refreshable.setCollected(i, true); // all items start collected
                }
                break;
            }
            case PropPrototypeId.RefreshableBox:
            case PropPrototypeId.RefreshableTank: {
                // Same fields as the rack group above, but no slot is marked collected.
                var refreshable = preplacedProp.GetComponent<RefreshableLootBehavior>();
                prop->data.refreshable.maxAmount = refreshable.editorOnly_maxAmount;
                prop->data.refreshable.givenItem = refreshable.editorOnly_itemGiven;
                prop->data.refreshable.amountPerPull = refreshable.editorOnly_amountPerPull;
                prop->data.refreshable.requiredId = refreshable.editorOnly_requiredId;
                // nothing starts collected
                break;
            }
            case PropPrototypeId.CollectableGreenSlate:
            case PropPrototypeId.CollectableHackSpike:
            case PropPrototypeId.CollectableOverrideModule:
            case PropPrototypeId.CollectablePowerCell:
            case PropPrototypeId.CollectableStruct:
            case PropPrototypeId.CollectablePlasmaCell:
            case PropPrototypeId.CollectableComponent:
            case PropPrototypeId.CollectableGeneric:
            case PropPrototypeId.SecretCompartment:
            case PropPrototypeId.CollectableCart:
            case PropPrototypeId.CollectableChairBacked:
            case PropPrototypeId.CollectableChairControl:
            case PropPrototypeId.CollectableStool:
            case PropPrototypeId.CollectableScreen:
            case PropPrototypeId.CollectableKeyboard:
            case PropPrototypeId.CollectableCanisterLong:
            case PropPrototypeId.CollectableCanisterShort:
            case PropPrototypeId.PumpCapBox:
            case PropPrototypeId.RemovableVentGrill: {
                var collectable = preplacedProp.GetComponent<CollectableItemBehavior>();
                prop->data.collectable.givenItem = collectable.editorOnly_givenItem;
                prop->data.collectable.amount = collectable.editorOnly_amount;
                prop->data.collectable.requiredId = collectable.editorOnly_requiredResearch;
                break;
            }
            case PropPrototypeId.PanelCover2x1:
            case PropPrototypeId.PanelCover2x2:
            case PropPrototypeId.PanelCover2x3: {
                // Panel covers fill the same collectable fields from SectorPanel and also record
                // its sector id.
                var panel = preplacedProp.GetComponent<SectorPanel>();
                prop->data.collectable.givenItem = panel.editorOnly_givenItem;
                prop->data.collectable.amount = panel.editorOnly_amount;
                prop->data.collectable.requiredId = panel.editorOnly_requiredResearch;
                prop->data.collectable.sector = panel._editorOnly_sectorId;
                break;
            }
            case PropPrototypeId.JunkObject: {
                var junk = preplacedProp.GetComponent<JunkObjectBehavior>();
                prop->data.junk.givenItem = junk.editorOnly_givenItem;
                prop->data.junk.neededItem = junk.editorOnly_neededItem;
                // BrokenPipe above writes this same meshIndex field, from its own behaviour.
                prop->data.junk.meshIndex = junk.editorOnly_meshIndex;
                break;
            }
            case PropPrototypeId.EndGoalSink: {
                var sink = preplacedProp.GetComponent<EndGoalSinkBehaviour>();
                var node = world.@get(prop->getNode(0));
                world.@get(node->getConnectionPoint(0))->setStaticItemType(world, sink.editorOnly_startingInput);
                break;
            }
            case PropPrototypeId.AccessServer: {
                var asb = preplacedProp.GetComponent<AccessServerBehavior>();
                prop->data.accessServer.sector = asb._editorOnlySector;
                // Schedules the next level-up 120 ticks after the current tick; at tick 500 it
                // becomes 620. The cycle length and effort start at zero.
                prop->data.accessServer.nextLevelUpTick = world.data.currentTick + 120;
                prop->data.accessServer.lastCycleLength = 0;
                prop->data.accessServer.lastEffort = 0;
                break;
            }
            // nothing that needs to be done for these

            case PropPrototypeId.Congealer:
                // The prototypes listed here keep only what setupProp built. A prototype not
                // listed anywhere matches no case and ends up the same way.
                break;
            case PropPrototypeId.Loom:
                break;
            case PropPrototypeId.BioVat:
                break;
            case PropPrototypeId.Cauldron:
                break;
            case PropPrototypeId.Reducer:
                break;
            case PropPrototypeId.NanitePress:
                break;
            case PropPrototypeId.SourceFlux:
                break;
            case PropPrototypeId.SourceMatter:
                break;
            case PropPrototypeId.ConveyorBelt:
                break;
            case PropPrototypeId.ConveyorRamp:
                break;
            case PropPrototypeId.ConveyorSplitter:
            break;
            case PropPrototypeId.Platform:
                break;
            case PropPrototypeId.VendingMachine:
                break;
            case PropPrototypeId.LaserEmitter:
                break;
            case PropPrototypeId.LaserReceiver:
                break;
            case PropPrototypeId.LaserExtender:
                break;
            case PropPrototypeId.IntermediatePipeSphere:
                break;
            case PropPrototypeId.PlaceableLamp:
                break;
            case PropPrototypeId.AmalgammationNode:
                break;
            case PropPrototypeId.BoxCrate:
                break;
            case PropPrototypeId.Locker:
                break;
            case PropPrototypeId.Consolidator:
                break;
            case PropPrototypeId.PipePuzzle:
                break;
            case PropPrototypeId.Fabricator:
                break;
            case PropPrototypeId.CollectableCarbine:
                break;
            case PropPrototypeId.CollectableRifle:
                break;
            case PropPrototypeId.CollectableDrone:
                break;
            case PropPrototypeId.FoamGen:
                break;
            case PropPrototypeId.CollectableSlideRack:
                break;
            case PropPrototypeId.CollectableOrbReactor:
                break;
            case PropPrototypeId.CollectableControlDeskSingle:
                break;
            case PropPrototypeId.CollectableControlDeskLong:
                break;
            case PropPrototypeId.CollectableObtainiumTank:
                break;
            case PropPrototypeId.HabPanel1:
                break;
            case PropPrototypeId.HabPanel2:
                break;
            case PropPrototypeId.HabPanel3:
                break;
            case PropPrototypeId.HabPanel4:
                break;
            case PropPrototypeId.HabPanel5:
                break;
            case PropPrototypeId.HabPanel6:
                break;
            case PropPrototypeId.HabPanel8:
                break;
            case PropPrototypeId.DoubleSlideLocker:
                break;
            case PropPrototypeId.UnpackerPlatform:
                break;
            case PropPrototypeId.UnpackerOutlet:
                break;
            case PropPrototypeId.UnpackerBooster:
                break;
            case PropPrototypeId.Decrypter:
                break;
            case PropPrototypeId.Keysmith:
                break;
            case PropPrototypeId.SocketStation:
                break;
            case PropPrototypeId.Recycler:
                break;
            case PropPrototypeId.TankDrainer:
                break;
            case PropPrototypeId.BigPipeSplitter:
                break;
            case PropPrototypeId.AreaFluidSocketAether:
            case PropPrototypeId.AreaFluidSocketSpark:
            case PropPrototypeId.AreaFluidSocketFixFoamSmall:
                break;
        }
        // Deactivating first hides the object at once, since Destroy only takes effect at the end
        // of the frame.
        preplacedProp.gameObject.SetActive(false);
        GameObject.Destroy(preplacedProp.gameObject);

        return prop;
    }

    /// <summary>
    /// Builds an AllocatorContext for a given player index, seeding it with the correct
    /// next-id watermarks derived from the per-player generation of existing allocated slabs.
    /// This ensures newly created entities never shadow-alias with existing ones.
    /// </summary>
    public static unsafe AllocatorContext buildAllocatorContext(World world, int playerIndex) {
        // Only slabs that are allocated and carry this player index count toward the watermarks;
        // freed slabs and other players' slabs are ignored.
        var ctx = new AllocatorContext();
        ctx.data.playerIndex = playerIndex;

        // Find the max perPlayerGeneration currently used by this player's allocated props
        uint maxPropGen = 0;
        for (int i = 0; i < world.props.slabs.size; i++) {
            var p = world.props.slabs.@get(i);
            if (p->slabHeader.allocated && p->slabHeader.playerIndex == playerIndex)
                maxPropGen = Math.Max(maxPropGen, p->slabHeader.perPlayerGeneration);
        }
        // Example: if the player's allocated props have generations 3, 7 and 5, nextPropId becomes
        // 8; a player with no allocated props starts at 1.
        ctx.data.nextPropId = maxPropGen + 1;

        // Same for nodes
        uint maxNodeGen = 0;
        for (int i = 0; i < world.nodes.slabs.size; i++) {
            var n = world.nodes.slabs.@get(i);
            if (n->slabHeader.allocated && n->slabHeader.playerIndex == playerIndex)
                maxNodeGen = Math.Max(maxNodeGen, n->slabHeader.perPlayerGeneration);
        }
        // Nodes get their own counter, computed independently of props.
        ctx.data.nextNodeId = maxNodeGen + 1;

        // Same for connection points
        uint maxCpGen = 0;
        for (int i = 0; i < world.connectionPoints.slabs.size; i++) {
            var cp = world.connectionPoints.slabs.@get(i);
            if (cp->slabHeader.allocated && cp->slabHeader.playerIndex == playerIndex)
                maxCpGen = Math.Max(maxCpGen, cp->slabHeader.perPlayerGeneration);
        }
        // Connection points likewise get an independent counter, so the three id sequences never
        // constrain each other.
        ctx.data.nextConnectionPointId = maxCpGen + 1;

        return ctx;
    }

    /// <summary>
    /// Removes every prop whose position is inside `chunk.chunkBounds` (only the spectator's
    /// when `spectatorOwnedOnly` is set), refunding the craft cost of refundable prototypes,
    /// then re-instantiates the prefab stored in `chunk.sourcePrefabPath`, keeping only props
    /// whose position also falls inside the bounds.
    /// </summary>
    public unsafe void reloadLevelChunkProps(World world, LevelChunk chunk, bool spectatorOwnedOnly,
                                             out int removedCount, out int addedCount) {
        // Counts start at zero, so the early returns below report nothing removed or added.
        removedCount = 0;
        addedCount = 0;

        // Each missing setting is logged and returns before anything in the world changes.
        if (chunk.chunkBounds == null) {
            Debug.LogError("SystemSync.reloadLevelChunkProps: LevelChunk '" + chunk.gameObject.name + "' has no chunkBounds set.");
            return;
        }
        if (string.IsNullOrEmpty(chunk.sourcePrefabPath)) {
            Debug.LogError("SystemSync.reloadLevelChunkProps: LevelChunk '" + chunk.gameObject.name + "' has no sourcePrefabPath set.");
            return;
        }
        var sourcePrefab = Resources.Load<GameObject>(chunk.sourcePrefabPath);
        if (sourcePrefab == null) {
            Debug.LogError("SystemSync.reloadLevelChunkProps: LevelChunk '" + chunk.gameObject.name + "' - no prefab found at Resources path '" + chunk.sourcePrefabPath + "'.");
            return;
        }

        // Seeded from the spectator's current generations, so the new props get ids past every one
        // the spectator already holds.
        var allocatorContext = SystemSync.buildAllocatorContext(world, Constants.SPECTATOR_PLAYER_INDEX);

        // cache because checking refundability loads the prototype's prefab
        var refundableCache = new Dictionary<PropPrototypeId, bool>();
        // A missing prefab or a missing PropBehaviour counts as not refundable. Each answer,
        // including false, is cached per prototype, so each prefab is loaded at most once per
        // reload.
        bool isPrototypeRefundable(PropPrototypeId id) {
            if (!refundableCache.TryGetValue(id, out bool refundable)) {
                var prefab = Resources.Load<GameObject>("PropPrefabs/" + id);
                refundable = prefab != null && prefab.TryGetComponent<PropBehaviour>(out var prefabBehaviour) && prefabBehaviour.IsRefundable;
                refundableCache[id] = refundable;
            }
            return refundable;
        }

        // remove props that sit inside the bounds, refunding the craft cost
        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.@get(i);
            // Props outside the chunk, and other players' props when spectatorOwnedOnly is set,
            // are left untouched.
            if (!prop->slabHeader.allocated || !chunk.ContainsPoint(prop->position)) {
                continue;
            }
            if (spectatorOwnedOnly && prop->slabHeader.playerIndex != Constants.SPECTATOR_PLAYER_INDEX) {
                continue;
            }
            var prototypeId = prop->prototypeId;
            // flag decrypter state dirty when server props are removed
            if (prototypeId == PropPrototypeId.AccessServer || prototypeId == PropPrototypeId.Decrypter) {
               world.data.decrypterDirty = true;
            }
            if (isPrototypeRefundable(prototypeId)) {
                var prototype = PropPrototypes.instance[prototypeId];
                // Before the craft cost is added back, each upgrade slot is cleared. For slot
                // crafters, each slot's output is collected and its input cleared.
                for (int j = 0; j < prototype.upgradeSlots.Count; j += 1) {
                    PropLogic.trySetUpgradeSlot(world, prop, j, false);
                }
                if (Constants.slotCrafterRecipes.ContainsKey(prototypeId)) {
                    for (int j = 0; j < prop->data.slotCrafter.slotCount; j += 1) {
                        //refund everything including crafted items
                        PropLogic.tryCollectSlotCrafterOutput(world, prop, j);
                        PropLogic.trySetSlotCrafterInput(world, prop, j, false);
                    }
                }
                // Adds craftCost units of craftCostItemId to world.data.inventory.
                world.data.inventory.adjustCount(prototype.craftCostItemId, prototype.craftCost);
            }
            // Every prop that passed the filters is deleted, whether or not it was refunded.
            PropLogic.deleteProp(world, prop);
            removedCount += 1;
        }

        // instantiate the prefab and keep only the props inside the bounds
        var holder = new GameObject();
        holder.SetActive(false); // don't let the copy's own Awake/Start run
        var instance = GameObject.Instantiate(sourcePrefab, holder.transform);

        // The true argument includes inactive components, which is required because the whole copy
        // sits under the inactive holder.
        var preplacedProps = instance.GetComponentsInChildren<PropBehaviour>(true);
        int skippedOutside = 0;
        if (preplacedProps.Length == 0) {
            Debug.LogWarning("SystemSync.reloadLevelChunkProps: prefab at '" + chunk.sourcePrefabPath + "' has no PropBehaviour content - check sourcePrefabPath is pointing at the right asset.");
        }
        foreach (var preplacedProp in preplacedProps) {
            // Uses the same containment test as the removal pass; a prop the prefab places outside
            // the bounds is skipped and only counted.
            if (!chunk.ContainsPoint(preplacedProp.transform.position)) {
                skippedOutside += 1;
                continue;
            }
            // convertPreplacedProp destroys each converted child; the holder is destroyed below
            // along with everything skipped.
            SystemSync.convertPreplacedProp(world, preplacedProp, allocatorContext);
            addedCount += 1;
        }
        if (skippedOutside > 0) {
            // Not an error, but worth knowing if a chunk unexpectedly comes back empty.
            Debug.Log("SystemSync.reloadLevelChunkProps: " + skippedOutside + " PropBehaviour(s) from the instantiated copy fell outside chunk.ContainsPoint and were skipped.");
        }

        GameObject.Destroy(holder);

        // Handles reloaded props that land on the exact position of a same-type prop the removal
        // pass kept, such as another player's prop when spectatorOwnedOnly is set. Whichever has
        // the lower slab index stays.
        removeDuplicateProps(world);
        // Set once all removals, additions and deduplication are done.
        world.data.dirty = true;

        Debug.Log("SystemSync.reloadLevelChunkProps: reloaded '" + chunk.gameObject.name + "' - removed " + removedCount + " props, added " + addedCount + " props.");
    }

    /// <summary>
    /// Removes every prop whose prototype is one of `prototypeIds` and whose position is inside
    /// `chunk.chunkBounds`, then re-instantiates the prefab stored in `chunk.sourcePrefabPath`,
    /// keeping only props of the same prototypes whose position also falls inside the bounds.
    /// Unlike `reloadLevelChunkProps`, this is a replace-in-place: nothing is refunded and the
    /// rest of the chunk is left untouched.
    /// </summary>
    public unsafe void reloadLevelChunkPropsOfType(World world, LevelChunk chunk, out int removedCount, out int addedCount, params PropPrototypeId[] prototypeIds) {
        removedCount = 0;
        addedCount = 0;

        if (chunk.chunkBounds == null) {
            Debug.LogError("SystemSync.reloadLevelChunkPropsOfType: LevelChunk '" + chunk.gameObject.name + "' has no chunkBounds set.");
            return;
        }
        if (string.IsNullOrEmpty(chunk.sourcePrefabPath)) {
            Debug.LogError("SystemSync.reloadLevelChunkPropsOfType: LevelChunk '" + chunk.gameObject.name + "' has no sourcePrefabPath set.");
            return;
        }
        var sourcePrefab = Resources.Load<GameObject>(chunk.sourcePrefabPath);
        if (sourcePrefab == null) {
            Debug.LogError("SystemSync.reloadLevelChunkPropsOfType: LevelChunk '" + chunk.gameObject.name + "' - no prefab found at Resources path '" + chunk.sourcePrefabPath + "'.");
            return;
        }

        // Duplicate ids collapse. An empty list removes and adds nothing, though the prefab is
        // still instantiated and destroyed.
        var targetPrototypes = new HashSet<PropPrototypeId>(prototypeIds);

        // The spectator context is reused for every prop added below, so their ids keep rising
        // within this call.
        var allocatorContext = SystemSync.buildAllocatorContext(world, Constants.SPECTATOR_PLAYER_INDEX);

        // remove props of the target prototypes that sit inside the bounds
        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.@get(i);
            // There is no ownership filter and no refund here: any player's matching prop inside
            // the bounds is deleted.
            if (!prop->slabHeader.allocated || !targetPrototypes.Contains(prop->prototypeId) || !chunk.ContainsPoint(prop->position)) {
                continue;
            }
            PropLogic.deleteProp(world, prop);
            removedCount += 1;
        }

        // instantiate the prefab and keep only the props of the target prototypes inside the bounds
        var holder = new GameObject();
        holder.SetActive(false); // don't let the copy's own Awake/Start run
        var instance = GameObject.Instantiate(sourcePrefab, holder.transform);

        var preplacedProps = instance.GetComponentsInChildren<PropBehaviour>(true);
        foreach (var preplacedProp in preplacedProps) {
            // A prefab prop is converted only if both its prototype is in the set and its position
            // passes the chunk test.
            if (!targetPrototypes.Contains(preplacedProp.PropPrototypeId) || !chunk.ContainsPoint(preplacedProp.transform.position)) {
                continue;
            }
            SystemSync.convertPreplacedProp(world, preplacedProp, allocatorContext);
            addedCount += 1;
        }

        GameObject.Destroy(holder);

        removeDuplicateProps(world);
        world.data.dirty = true;

        Debug.Log("SystemSync.reloadLevelChunkPropsOfType: reloaded [" + string.Join(", ", targetPrototypes) + "] in '" + chunk.gameObject.name + "' - removed " + removedCount + ", added " + addedCount + ".");
    }

    // Keeps the first prop at each position+type & deletes the rest.
    public static unsafe void removeDuplicateProps(World world) {
        // Keys are (prototype, position) pairs already kept; the bool value only marks presence.
        var seen = new Dictionary<(PropPrototypeId prototypeId, Vec3f position), bool>();

        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.@get(i);
            if (!prop->slabHeader.allocated) {
                continue;
            }

            // Positions must match exactly for two props to collide. Example: two HabPanel1 at (1,
            // 2, 3) in slabs 4 and 9 keep slab 4 and delete slab 9.
            var key = (prop->prototypeId, prop->position);
            if (seen.ContainsKey(key)) {
                Debug.Log(string.Format("SystemSync: removing duplicate prop {0} at {1} - another {2} already exists at this position",
                    prop->prototypeId, prop->position, prop->prototypeId));
                PropLogic.deleteProp(world, prop);
            } else {
                seen[key] = true;
            }
        }
    }

    /// <summary>
    /// setupProp must run before the node is read. The sphere's first node supplies connection
    /// points 0 and 1, and both get pipeType so the imported chain carries one pipe type end to
    /// end.
    /// </summary>
    static unsafe Prop* newSphere(World world, Vec3f position, PipeType pipeType, AllocatorContext allocator) {
        var prop = world.@get(world.props.allocate(allocator));
        prop->prototypeId = PropPrototypeId.IntermediatePipeSphere;
        prop->position = position;
        PropLogic.setupProp(world, prop, allocator);

        var node = world.@get(prop->getNode(0));
        var cpIn = world.@get(node->getConnectionPoint(0));
        var cpOut = world.@get(node->getConnectionPoint(1));
        cpIn->pipeType = pipeType;
        cpOut->pipeType = pipeType;

        return prop;
    }
}
