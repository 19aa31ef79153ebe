/*
 * Records player actions as sequenced entries on an instance list, and replays any list of such
 * actions against a World through the static apply method. The add helpers build payloads. For
 * pipes and platforms they also predict the identifier of the point or platform that apply will
 * create, so a caller can chain further actions onto it before anything has run. apply handles
 * each action in order. It validates the action, and a failed check breaks out silently and leaves
 * that action with no effect. For actions whose playerIndex is 0, apply swaps in the network
 * manager's allocator context and writes the advanced context back afterwards, so allocations
 * continue across actions. calculatePipeCost is shared by apply and outside callers, and reads the
 * world from PiperMain rather than taking it as an argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using UVector3 = UnityEngine.Vector3;

/// <summary>
/// Holds one player's pending actions in myInputActions. nextSequenceNumber is the only other
/// state, and only add advances it.
/// </summary>
public class InputActionManager {
    /// <summary>
    /// Stamps the action with the next sequence number and appends it boxed. Numbers start at 1 and
    /// grow by one per call on this instance, so three calls give 1, 2 and 3 in list order.
    /// </summary>
    public void add(InputAction inputAction) {
        inputAction.sequenceNumber = nextSequenceNumber;
        nextSequenceNumber++;
        myInputActions.Add(new BoxStruct<InputAction>(inputAction));
    }

    /// <summary>
    /// Queues an oriented box. apply later locks every unlocked FloatingPlatform whose position
    /// lies inside it, but only once the Keysmith research is unlocked.
    /// </summary>
    public void addLockPlatformsInArea(UVector3 center, UVector3 halfExtents, UVector3 eulerRotation) {
        add(new LockPlatformsInAreaData() {
            center = center,
            halfExtents = halfExtents,
            eulerRotation = eulerRotation,
        });
    }

    /// <summary>
    /// Queues a PlacePipe and returns the identifier of the free end the pipe will leave behind.
    /// The caller can then start the next pipe from it before apply has run.
    /// </summary>
    public ConnectionPointNetworkIdentifier addPipe(PipeTargetNetworkIdentifier from,
                                                    PipeTargetNetworkIdentifier to) {
        add(new PlacePipeData() {
            from = from,
            to = to,
        });

        // An existing target gets no new sphere, so there is no new free point to hand back.
        if (to.isExistingPoint) {
            return default;
        }

        // Predicts the IntermediatePipeSphere that apply creates at the target position. apply
        // connects that sphere's connection point 0 to the pipe, so connection point 1 is the one
        // left open for the next segment.
        var networkIdentifier = new ConnectionPointNetworkIdentifier();
        networkIdentifier.nodeNetworkIdentifier.propNetworkIdentifier.propPrototypeId =
            PropPrototypeId.IntermediatePipeSphere;
        networkIdentifier.nodeNetworkIdentifier.propNetworkIdentifier.position = to.u.position;
        networkIdentifier.nodeNetworkIdentifier.nodeIndex = 0;
        networkIdentifier.connectionIndex = 1; // zero based index of 2nd node connection point
        return networkIdentifier;
    }

    /// <summary>
    /// Chains pipes through up to four intermediate positions. With start S, positions [P1, P2] and
    /// final F, it queues S to P1, then P1's free point to P2, then P2's free point to F. It
    /// returns whatever the final addPipe returns, which is default when F is an existing point.
    /// </summary>
    public ConnectionPointNetworkIdentifier addMultiplePipes(PipeTargetNetworkIdentifier start,
                                                             List<UVector3> intermediatePositions,
                                                             PipeTargetNetworkIdentifier finalTarget) {
        // Only checked by a debug assertion, so longer lists still run in builds where it is
        // inactive.
        SUtil.DebugAssert(intermediatePositions.Count <= 4);

        var from = start;
        var networkIdentifier = new ConnectionPointNetworkIdentifier();
        for (var i = 0; i < intermediatePositions.Count; i++) {
            // Each bare position becomes a new sphere target, and the predicted identifier of its
            // free point is kept for the next segment.
            networkIdentifier = addPipe(from, intermediatePositions[i]);
            // The next segment starts from the predicted point as an existing point. apply
            // therefore checks that this point exists and is unconnected when the segment is
            // replayed.
            from = new PipeTargetNetworkIdentifier() {
                isExistingPoint = true,
                u = new PipeTargetNetworkIdentifierUnion() {
                    connectionPoint = networkIdentifier,
                },
            };
        }

        // The last segment goes to the caller's target. The returned identifier follows the rule
        // in addPipe for that target.
        networkIdentifier = addPipe(from, finalTarget);
        return networkIdentifier;
    }

    /// <summary>
    /// Turns the raw point into a network identifier so the action can be replayed by apply without
    /// the pointer. The assertion requires the point to be connected to something that still
    /// resolves.
    /// </summary>
    public unsafe void addDisconnectPipe(World world, ConnectionPoint* point) {
        SUtil.DebugAssert(world.tryGet(point->connectedTo) != null);
        add(new DisconnectPipeData() {
            point = new ConnectionPointNetworkIdentifier(world, point),
        });
    }

    /// <summary>
    /// hitPoint travels with the action and apply passes it to PipeSlice.ApplySlice, together with
    /// the resolved point and the allocator context.
    /// </summary>
    public unsafe void addSlicePipe(World world, ConnectionPoint* point, UVector3 hitPoint) {
        add(new SlicePipeData() {
            point = new ConnectionPointNetworkIdentifier(world, point),
            hitPoint = hitPoint,
        });
    }

    /// <summary>
    /// apply ignores this action if the point no longer resolves by the time it runs.
    /// </summary>
    public unsafe void addDeletePipeRun(World world, ConnectionPoint* point) {
        add(new DeletePipeRunData() {
            point = new ConnectionPointNetworkIdentifier(world, point),
        });
    }

    /// <summary>
    /// Queues a link between two platform points and predicts the platform created at the end. The
    /// caller can use that prediction as the start of the next segment.
    /// </summary>
    public PlatformPointNetworkIdentifier addPlacePlatform(PlatformPointNetworkIdentifier start,
                                                           PlatformPointNetworkIdentifier end) {
        add(new PlacePlatformData() {
            source = start,
            destination = end,
        });

        // An existing end platform is reused by apply, so nothing new is predicted and INVALID is
        // returned.
        if (end.isPlatform) {
            return PlatformPointNetworkIdentifier.INVALID;
        }

        // Mirrors what apply builds for a missing destination: a Platform prop at the end position
        // that carries the same grounded flag.
        var result = new PlatformPointNetworkIdentifier();
        result.isPlatform = true;
        result.grounded = end.grounded;
        result.u.platform.propPrototypeId = PropPrototypeId.Platform;
        result.u.platform.position = end.u.position;
        return result;
    }

    /// <summary>
    /// Replays the actions in list order. Each action gets its own allocator context, built from
    /// the data recorded with the action. No result is returned, and any rejected action simply has
    /// no effect on the world.
    /// </summary>
    public static unsafe void apply(World world, List<BoxStruct<InputAction>> inputActions) {
        foreach (var inputActionBox in inputActions) {
            var allocatorContext = new AllocatorContext();
            allocatorContext.data = inputActionBox.v.allocatorData;

            var playerIndex = allocatorContext.data.playerIndex;
            // Player index 0 is treated as this client's own player. Its actions take their
            // allocator state from the network manager, not from the recorded data.
            var thisPlayer = playerIndex == 0;
            if (thisPlayer) {
                // Copies the manager's current context over the recorded one, and also into the
                // action itself, so the action carries the state that was actually used.
                allocatorContext.data = PiperMain.p.game.networkManager.allocatorContextData;
                // It's a bit janky to write from any clients, but hmm well whatever
                inputActionBox.v.allocatorData =
                    PiperMain.p.game.networkManager.allocatorContextData;
            }

            // Every case resolves its references with tryGet first and breaks when something is
            // gone. An action that refers to a prop removed earlier in the same list is therefore
            // dropped.
            var type = inputActionBox.v.type;
            switch (type) {
                // Places the prop with no inventory check and no cost.
                case InputActionType.PlaceProp: {
                    var prop = world.get(world.props.allocate(allocatorContext));
                    prop->prototypeId = inputActionBox.v.data.placeProp.propPrototypeId;
                    prop->position = inputActionBox.v.data.placeProp.position;
                    prop->eulerRotation = inputActionBox.v.data.placeProp.eulerRotation;
                    PropLogic.setupProp(world, prop, allocatorContext);
                    break;
                }
                // Uses the placePropWithCost payload. It needs at least one of the prototype's
                // itemId in the inventory, and consumes exactly one after setupProp.
                case InputActionType.PlacePropUsingItem: {
                    var propPrototypeId = inputActionBox.v.data.placePropWithCost.propPrototypeId;
                    var propPrototype = PropPrototypes.instance[propPrototypeId];
                    var itemPrototypeId = propPrototype.itemId;
                    if (world.data.inventory.getCount(itemPrototypeId) < 1) {
                        break;
                    }
                    var prop = world.get(world.props.allocate(allocatorContext));
                    prop->prototypeId = inputActionBox.v.data.placePropWithCost.propPrototypeId;
                    prop->position = inputActionBox.v.data.placePropWithCost.position;
                    prop->eulerRotation = inputActionBox.v.data.placePropWithCost.eulerRotation;
                    PropLogic.setupProp(world, prop, allocatorContext);
                    world.data.inventory.adjustCount(itemPrototypeId, -1);
                    break;
                }
                // Needs craftCost of craftCostItemId. For example, a cost of 3 with 2 in stock
                // breaks before any allocation, so the world is unchanged. The cost is deducted
                // only after setupProp.
                case InputActionType.PlacePropWithCost: {
                    var propPrototypeId = inputActionBox.v.data.placePropWithCost.propPrototypeId;
                    PropPrototype propPrototype = PropPrototypes.instance[propPrototypeId];
                    if (world.data.inventory.getCount(propPrototype.craftCostItemId) < propPrototype.craftCost) {
                        break;
                    }

                    Prop* prop = world.get(world.props.allocate(allocatorContext));
                    prop->prototypeId = inputActionBox.v.data.placePropWithCost.propPrototypeId;
                    prop->position = inputActionBox.v.data.placePropWithCost.position;
                    prop->eulerRotation = inputActionBox.v.data.placePropWithCost.eulerRotation;
                    PropLogic.setupProp(world, prop, allocatorContext);
                    world.data.inventory.adjustCount(propPrototype.craftCostItemId, -propPrototype.craftCost);
                    break;
                }
                // canAffordCopy is given the upgradeMask as well as the prototype id, so the
                // affordability test covers the mask as well as the base prototype. Only the base
                // craftCost is deducted directly here.
                case InputActionType.PlacePropCopy: {
                    var placePropCopyData = inputActionBox.v.data.placePropCopy;
                    if (!PropLogic.canAffordCopy(world, placePropCopyData.propPrototypeId, placePropCopyData.upgradeMask)) {
                        break;
                    }
                    PropPrototype propPrototype = PropPrototypes.instance[placePropCopyData.propPrototypeId];
                    Prop* prop = world.get(world.props.allocate(allocatorContext));
                    prop->prototypeId = placePropCopyData.propPrototypeId;
                    prop->position = placePropCopyData.position;
                    prop->eulerRotation = placePropCopyData.eulerRotation;
                    PropLogic.setupProp(world, prop, allocatorContext);
                    world.data.inventory.adjustCount(propPrototype.craftCostItemId, -propPrototype.craftCost);
                    // Visits at most 8 slots and never more than the prototype has. Mask 0b101 on
                    // a three-slot prop sets slots 0 and 2, while bits at index 8 or above are
                    // never read.
                    for (int _upgradeSlot = 0; _upgradeSlot < propPrototype.upgradeSlots.Count && _upgradeSlot < 8; _upgradeSlot++) {
                        if ((placePropCopyData.upgradeMask >> _upgradeSlot & 1) != 0) {
                            PropLogic.trySetUpgradeSlot(world, prop, _upgradeSlot, true);
                        }
                    }
                    break;
                }
                // Two-point props need a two-point prototype, the craft cost, a span within
                // maxLength plus a 0.01 tolerance, and at least one effective unit. With maxLength
                // 10, a span of 10.005 passes and 10.02 is rejected.
                case InputActionType.PlaceTwoPointProp: {
                    var data = inputActionBox.v.data.placeTwoPointProp;
                    if (!TwoPointProps.isTwoPoint(data.propPrototypeId)) {
                        break;
                    }
                    var prototype = PropPrototypes.instance[data.propPrototypeId];
                    if (world.data.inventory.getCount(prototype.craftCostItemId) < prototype.craftCost) {
                        break;
                    }
                    float distance = UVector3.Distance(data.position, data.farPosition);
                    if (distance > Constants.propPlacementSettings[data.propPrototypeId].maxLength + 0.01f) {
                        break;
                    }
                    // effectiveCount is worked out from the requested count and the measured
                    // distance. A result below 1 rejects the action before any prop is allocated.
                    int effectiveCount = TwoPointProps.effectiveCount(data.propPrototypeId, data.count, distance);
                    if (effectiveCount < 1) {
                        break;
                    }
                    var prop = world.get(world.props.allocate(allocatorContext));
                    prop->prototypeId = data.propPrototypeId;
                    prop->position = data.position;
                    prop->eulerRotation = data.eulerRotation;
                    // The far end and count go into one of two payload layouts, chosen by the
                    // prototype. Portable workshops start at index 0, and racks store the
                    // effective count narrowed to a byte.
                    if (PortableWorkshops.isPortableWorkshop(data.propPrototypeId)) {
                        prop->data.portableWorkshop.farPos = data.farPosition;
                        prop->data.portableWorkshop.index = 0;
                    }
                    else {
                        prop->data.connectorRack.farPos = data.farPosition;
                        prop->data.connectorRack.activeCount = (byte)effectiveCount;
                    }
                    PropLogic.setupProp(world, prop, allocatorContext);
                    world.data.inventory.adjustCount(prototype.craftCostItemId, -prototype.craftCost);
                    break;
                }
                // Each research id can be built only once. getNodeBuilt is tested before cost, so
                // a second request for a built node costs nothing.
                case InputActionType.PlaceResearchNode: {
                    var researchId = inputActionBox.v.data.placeResearchNode.researchId;
                    if (world.data.researchNodesBuilt.getNodeBuilt(researchId)) {
                        break;
                    }

                    var propPrototypeId = inputActionBox.v.data.placeResearchNode.propPrototypeId;
                    PropPrototype propPrototype = PropPrototypes.instance[propPrototypeId];
                    if (world.data.inventory.getCount(propPrototype.craftCostItemId) < propPrototype.craftCost) {
                        break;
                    }

                    var prop = world.get(world.props.allocate(allocatorContext));
                    prop->prototypeId = inputActionBox.v.data.placeResearchNode.propPrototypeId;
                    prop->position = inputActionBox.v.data.placeResearchNode.position;
                    prop->eulerRotation = inputActionBox.v.data.placeResearchNode.eulerRotation;
                    // The research id is written before setupProp, so setupProp already sees the
                    // research id when it runs.
                    prop->data.researchNode.researchId = researchId;
                    PropLogic.setupProp(world, prop, allocatorContext);
                    world.data.inventory.adjustCount(propPrototype.craftCostItemId, -propPrototype.craftCost);
                    break;
                }
                // The refund and the recipe lookup use the prototype id stored in the identifier.
                // The slot-clearing loop uses the live prop's prototypeId.
                case InputActionType.RemovePropWithCraftCostRefund: {
                    var prop = inputActionBox.v.data.removePropWithCraftCostRefund.prop.tryGet(world);
                    if (prop == null) {
                        break;
                    }
                    var propPrototypeId =
                        inputActionBox.v.data.removePropWithCraftCostRefund.prop.propPrototypeId;
                    // Every upgrade slot is first set back to false, through the same
                    // trySetUpgradeSlot routine used to set it.
                    for (var i = 0; i < PropPrototypes.instance[prop->prototypeId].upgradeSlots.Count; i++) {
                        PropLogic.trySetUpgradeSlot(world, prop, i, false);
                    }
                    // Slot crafters get each slot's output collected and input cleared, within the
                    // prop's own slotCount, before the prop goes away.
                    if (Constants.slotCrafterRecipes.ContainsKey(propPrototypeId)) {
                        for (int slot = 0; slot < prop->data.slotCrafter.slotCount; slot++) {
                            PropLogic.tryCollectSlotCrafterOutput(world, prop, slot);
                            PropLogic.trySetSlotCrafterInput(world, prop, slot, false);
                        }
                    }
                    var propPrototype = PropPrototypes.instance[propPrototypeId];
                    // Adds the full craftCost back to the inventory, then the prop is deleted.
                    world.data.inventory.adjustCount(propPrototype.craftCostItemId, propPrototype.craftCost);
                    PropLogic.deleteProp(world, prop);
                    break;
                }
                case InputActionType.DeleteProp: {
                    var prop = inputActionBox.v.data.deleteProp.prop.tryGet(world);
                    if (prop == null) {
                        break;
                    }
                    // Deleting a BrokenPipe also adds 7 Obtainium. Other prototypes are deleted
                    // with no inventory change.
                    if (prop->prototypeId == PropPrototypeId.BrokenPipe) {
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 7);
                    }
                    PropLogic.deleteProp(world, prop);
                    break;
                }
                case InputActionType.MoveProp: {
                    var prop = inputActionBox.v.data.moveProp.prop.tryGet(world);
                    if (prop == null) {
                        break;
                    }

                    // Every connection point on every node is disconnected before the move, so no
                    // pipe is left attached to the old location.
                    for (var i = 0; i < prop->nodeCount; i++) {
                        var node = world.get(prop->getNode(i));
                        for (var j = 0; j < node->connectionPointCount; j++) {
                            var connectionPoint = world.get(node->getConnectionPoint(j));
                            NodeLogic.disconnect(world, connectionPoint);
                        }
                    }

                    // unlinkForMove runs after the disconnects and before the new position and
                    // rotation are written.
                    PropLogic.unlinkForMove(world, prop);
                    prop->position = inputActionBox.v.data.moveProp.position;
                    prop->eulerRotation = inputActionBox.v.data.moveProp.eulerRotation;
                    // Only Decrypter props raise decrypterDirty. Props with nodes, and
                    // StackableCrate props, raise unpackerDirty. Every move raises the general
                    // dirty flag.
                    if (prop->prototypeId == PropPrototypeId.Decrypter) {
                        world.data.decrypterDirty = true;
                    }

                    if (prop->nodeCount > 0 || prop->prototypeId == PropPrototypeId.StackableCrate) {
                        world.data.unpackerDirty = true;
                    }

                    world.data.dirty = true;
                    break;
                }
                case InputActionType.SlotCrafterChangeRecipe: {
                    var prop = inputActionBox.v.data.slotCrafterChangeRecipe.prop.tryGet(world);
                    var recipe = inputActionBox.v.data.slotCrafterChangeRecipe.recipe;
                    PropLogic.trySetSlotCrafterRecipe(world, prop, recipe);
                    break;
                }
                case InputActionType.SlotCrafterSlotInteraction: {
                    var prop = inputActionBox.v.data.slotCrafterSlotInteraction.prop.tryGet(world);
                    var slotIndex = inputActionBox.v.data.slotCrafterSlotInteraction.slotIndex;
                    PropLogic.trySlotCrafterSlotInteract(world, prop, slotIndex);
                    break;
                }
                // Reads the same payload as the single-slot interaction. It collects each slot
                // that has output and then sets every slot's input to true, for slotIndex 0 up to
                // slotCount minus 1.
                case InputActionType.SlotCrafterSuperSlotInteraction: {
                    var prop = inputActionBox.v.data.slotCrafterSlotInteraction.prop.tryGet(world);
                    if (prop == null) {
                        break;
                    }
                    for (int slotIndex = 0; slotIndex < prop->data.slotCrafter.slotCount; slotIndex++) {
                        if (prop->data.slotCrafter.getOutput(slotIndex)) {
                            PropLogic.tryCollectSlotCrafterOutput(world, prop, slotIndex);
                        }
                        PropLogic.trySetSlotCrafterInput(world, prop, slotIndex, true);
                    }
                    break;
                }
                // Every check comes before any allocation, so a rejected pipe leaves the world and
                // inventory untouched. The first test rejects at once when no Obtainium is left.
                case InputActionType.PlacePipe: {
                    if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) <= 0) {
                        break;
                    }
                    ConnectionPointHandle handle1 = ConnectionPointHandle.Null;
                    // An existing start must still resolve and must be free. A point whose
                    // connectedTo is non-null rejects the whole action.
                    if (inputActionBox.v.data.placePipe.from.isExistingPoint) {
                        ConnectionPoint* connectionPoint =
                            inputActionBox.v.data.placePipe.from.u.connectionPoint.tryGet(world);
                        if (connectionPoint == null || connectionPoint->connectedTo != null) {
                            break;
                        }
                        handle1 = connectionPoint->getHandleToSelf();
                    }

                    ConnectionPointHandle handle2 = ConnectionPointHandle.Null;
                    // The same rule applies to an existing end point.
                    if (inputActionBox.v.data.placePipe.to.isExistingPoint) {
                        ConnectionPoint* connectionPoint =
                            inputActionBox.v.data.placePipe.to.u.connectionPoint.tryGet(world);
                        if (connectionPoint == null || connectionPoint->connectedTo != null) {
                            break;
                        }
                        handle2 = connectionPoint->getHandleToSelf();
                    }

                    // The cost is the ceiling of the distance between the two ends. A span of 2.3
                    // costs 3 and needs at least 3 Obtainium.
                    var cost = calculatePipeCost(inputActionBox.v.data.placePipe.from,
                                                 inputActionBox.v.data.placePipe.to);
                    if (cost > world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium)) {
                        break;
                    }

                    // A bare start position gets a new IntermediatePipeSphere. Both of its
                    // connection points take the requested pipe type, and point 0 becomes the
                    // pipe's start.
                    if (!inputActionBox.v.data.placePipe.from.isExistingPoint) {
                        var fromProp = world.get(world.props.allocate(allocatorContext));
                        fromProp->prototypeId = PropPrototypeId.IntermediatePipeSphere;
                        fromProp->position = inputActionBox.v.data.placePipe.from.u.position;
                        PropLogic.setupProp(world, fromProp, allocatorContext);
                        Node* fromNode = world.get(fromProp->getNode(0));
                        world.get(fromNode->getConnectionPoint(0))->pipeType =
                            inputActionBox.v.data.placePipe.from.pipeType;
                        world.get(fromNode->getConnectionPoint(1))->pipeType =
                            inputActionBox.v.data.placePipe.from.pipeType;
                        handle1 = fromNode->getConnectionPoint(0);
                    }

                    // A bare end position gets a sphere whose types are copied from handle1's
                    // point, so the new end matches the start, whether that start is existing or
                    // new. Point 0 is connected here, and addPipe's prediction of point 1 as the
                    // free end relies on that.
                    if (!inputActionBox.v.data.placePipe.to.isExistingPoint) {
                        var toProp = world.get(world.props.allocate(allocatorContext));
                        toProp->prototypeId = PropPrototypeId.IntermediatePipeSphere;
                        toProp->position = inputActionBox.v.data.placePipe.to.u.position;
                        PropLogic.setupProp(world, toProp, allocatorContext);
                        Node* toNode = world.get(toProp->getNode(0));
                        ConnectionPoint* toConnection0 = world.get(toNode->getConnectionPoint(0));
                        ConnectionPoint* toConnection1 = world.get(toNode->getConnectionPoint(1));
                        toConnection0->pipeType = world.get(handle1)->pipeType;
                        toConnection1->pipeType = world.get(handle1)->pipeType;
                        handle2 = toProp->getNode(0).p->getConnectionPoint(0);
                    }

                    // Connects the two handles and deducts the Obtainium cost. It then raises
                    // unpackerDirty.
                    NodeLogic.connect(world, handle1, handle2);
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -cost);
                    world.data.unpackerDirty = true;
                    break;
                }
                case InputActionType.DisconnectPipe: {
                    var point = inputActionBox.v.data.disconnectPipe.point.tryGet(world);
                    if (point == null) {
                        break;
                    }
                    // Disconnects the resolved point and raises unpackerDirty. Nothing is
                    // refunded.
                    PropLogic.disconnect(world, point);
                    world.data.unpackerDirty = true;
                    break;
                }
                case InputActionType.SlicePipe: {
                    var point = inputActionBox.v.data.slicePipe.point.tryGet(world);
                    if (point == null) {
                        break;
                    }
                    PipeSlice.ApplySlice(world,
                                         allocatorContext,
                                         point,
                                         inputActionBox.v.data.slicePipe.hitPoint);
                    break;
                }
                // PipeSlice.DeleteRun is given the resolved point and the world, and nothing else.
                case InputActionType.DeletePipeRun: {
                    var point = inputActionBox.v.data.deletePipeRun.point.tryGet(world);
                    if (point == null) {
                        break;
                    }
                    PipeSlice.DeleteRun(world, point);
                    break;
                }
                // Platforms form doubly linked chains through next and previous. This case links
                // start.next to end and end.previous to start, creating whichever side is only a
                // position.
                case InputActionType.PlacePlatform: {
                    PropHandle handleSource = PropHandle.Null;
                    if (inputActionBox.v.data.placePlatform.source.isPlatform) {
                        Prop* platform =
                            inputActionBox.v.data.placePlatform.source.u.platform.tryGet(world);
                        if (platform == null) {
                            break;
                        }
                        handleSource = platform->getHandleToSelf();
                    }

                    PropHandle handleDestination = PropHandle.Null;
                    if (inputActionBox.v.data.placePlatform.destination.isPlatform) {
                        Prop* platform =
                            inputActionBox.v.data.placePlatform.destination.u.platform.tryGet(world);
                        if (platform == null) {
                            break;
                        }
                        handleDestination = platform->getHandleToSelf();
                    }

                    // Missing platforms are created only after both existing references have
                    // resolved. A stale reference therefore breaks before any allocation.
                    if (!inputActionBox.v.data.placePlatform.source.isPlatform) {
                        handleSource = world.props.allocate(allocatorContext);
                        Prop* platform = world.get(handleSource);
                        platform->prototypeId = PropPrototypeId.Platform;
                        platform->position = inputActionBox.v.data.placePlatform.source.u.position;
                        platform->data.platform.grounded =
                            inputActionBox.v.data.placePlatform.source.grounded;
                        PropLogic.setupProp(world, platform, allocatorContext);
                    }

                    if (!inputActionBox.v.data.placePlatform.destination.isPlatform) {
                        handleDestination = world.props.allocate(allocatorContext);
                        Prop* platform = world.get(handleDestination);
                        platform->prototypeId = PropPrototypeId.Platform;
                        platform->position =
                            inputActionBox.v.data.placePlatform.destination.u.position;
                        platform->data.platform.grounded =
                            inputActionBox.v.data.placePlatform.destination.grounded;
                        PropLogic.setupProp(world, platform, allocatorContext);
                    }

                    Prop* start = world.get(handleSource);
                    Prop* end = world.get(handleDestination);

                    // If start already has a next, it must be a chain end. A start with both links
                    // is mid-chain and rejects the action. Otherwise the chain is reversed so
                    // start's next becomes free.
                    if (world.tryGet(start->data.platform.next) != null) {
                        if (world.tryGet(start->data.platform.previous) != null) {
                            break;
                        }

                        // Swaps next and previous on each node, walking the old next links. A→B→C
                        // with start A becomes C→B→A, which leaves A's next empty for the new
                        // link.
                        Prop* iter = start;
                        while (iter != null) {
                            PropHandle tmp = iter->data.platform.previous;
                            PropHandle tmp2 = iter->data.platform.next;
                            iter->data.platform.previous = tmp2;
                            iter->data.platform.next = tmp;
                            iter = world.tryGet(tmp2);
                        }
                    }

                    // This mirrors the start case. An end with both links rejects the action, and
                    // an end that has only a previous link gets its chain reversed so its previous
                    // becomes free.
                    if (world.tryGet(end->data.platform.previous) != null) {
                        if (world.tryGet(end->data.platform.next) != null) {
                            break;
                        }

                        Prop* iter = end;
                        while (iter != null) {
                            PropHandle tmp = iter->data.platform.previous;
                            PropHandle tmp2 = iter->data.platform.next;
                            iter->data.platform.previous = tmp2;
                            iter->data.platform.next = tmp;
                            // Walks through tmp, the old previous link, because the reversal
                            // proceeds away from end along what used to be its predecessors.
                            iter = world.tryGet(tmp);
                        }
                    }

                    start->data.platform.next = end->getHandleToSelf();
                    end->data.platform.previous = start->getHandleToSelf();
                    break;
                }
                // Frees the platform and clears the back-links of its neighbours. Any neighbour
                // left with no links is then freed as well. In A–B–C, deleting B also frees A and
                // C.
                case InputActionType.DeletePlatform: {
                    Prop* nextPlatform = null;
                    Prop* prevPlatform = null;
                    Prop* platform = inputActionBox.v.data.deletePlatform.platform.tryGet(world);
                    if (platform != null) {
                        nextPlatform = world.tryGet(platform->data.platform.next);
                        prevPlatform = world.tryGet(platform->data.platform.previous);
                        // The neighbours are captured before the free, because their links can no
                        // longer be read from the platform afterwards.
                        world.props.free(platform->getHandleToSelf());

                        if (nextPlatform != null) {
                            nextPlatform->data.platform.previous = PropHandle.Null;
                            garbageCollectUnusedPlatform(world, nextPlatform);
                        }

                        if (prevPlatform != null) {
                            prevPlatform->data.platform.next = PropHandle.Null;
                            garbageCollectUnusedPlatform(world, prevPlatform);
                        }
                    }
                    break;
                }
                case InputActionType.SetPropUpgradeSlot: {
                    var prop = inputActionBox.v.data.setPropUpgradeSlot.prop.tryGet(world);
                    if (prop == null) {
                        break;
                    }
                    var index = inputActionBox.v.data.setPropUpgradeSlot.index;
                    var upgraded = inputActionBox.v.data.setPropUpgradeSlot.upgraded;
                    PropLogic.trySetUpgradeSlot(world, prop, index, upgraded);
                    break;
                }
                case InputActionType.CollectMakerOutput: {
                    var prop = inputActionBox.v.data.collectMakerOutput.prop.tryGet(world);
                    if (prop != null) {
                        PropLogic.tryCollectItems(world, prop);
                    }
                    break;
                }
                // A resolving prop makes this a purchase from that vending machine. Otherwise the
                // item is bought through tryBuyItem with no machine.
                case InputActionType.BuyItem: {
                    var itemToBuy = inputActionBox.v.data.buyItem.itemToBuy;
                    var vendingMachine = inputActionBox.v.data.buyItem.prop.tryGet(world);
                    if (vendingMachine != null) PropLogic.tryVendItem(world, vendingMachine, itemToBuy);
                    else PropLogic.tryBuyItem(world, itemToBuy);
                    break;
                }
                // The collectable is collected only when the research named by its requiredId is
                // unlocked. It is deleted right after collection.
                case InputActionType.CollectCollectable: {
                    Prop* prop = inputActionBox.v.data.collectCollectable.prop.tryGet(world);
                    if (prop == null) {
                        break;
                    }

                    if (!world.data.researchData.getUnlocked(prop->data.collectable.requiredId)) {
                        break;
                    }

                    PropLogic.CollectCollectable(world, prop);
                    PropLogic.deleteProp(world, prop);
                    break;
                }
                case InputActionType.CollectPart: {
                    var prop = inputActionBox.v.data.collectPart.prop.tryGet(world);
                    var partIndex = inputActionBox.v.data.collectPart.partIndex;
                    PropLogic.tryCollectPart(world, prop, partIndex);
                    break;
                }
                // The allocator context is passed in, so tryDisintegrateJunk can allocate. The
                // prop is deleted only when that call reports success.
                case InputActionType.Disintegrate: {
                    var prop = inputActionBox.v.data.disintegrate.prop.tryGet(world);
                    if (prop == null) {
                        break;
                    }
                    if (PropLogic.tryDisintegrateJunk(world, prop, allocatorContext)) {
                        PropLogic.deleteProp(world, prop);
                    }
                    break;
                }
                // The claimed count is compared with FINAL_SUBSTRATE before the new count is
                // added. Once the threshold has been reached, a claim of 2 pays 2 times
                // shardsPerFinalSubstrate in Shards instead of 2 Substrate.
                case InputActionType.CollectSubstrate: {
                    var count = PropLogic.getAvailableSubstrates(world);
                    if (world.data.goalData.substratesClaimed >= Constants.FINAL_SUBSTRATE) {
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Shard, count * Constants.shardsPerFinalSubstrate);
                    }
                    else {
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Substrate, count);
                    }

                    world.data.goalData.substratesClaimed += count;
                    // researchPointsProduced is reset on every claim, even when the available
                    // count is 0.
                    world.data.goalData.researchPointsProduced = 0;
                    break;
                }
                case InputActionType.CycleGoalSinkInput: {
                    var prop = inputActionBox.v.data.cycleGoalSinkInput.goalSink.tryGet(world);
                    if (prop == null) {
                        break;
                    }

                    // Cycles the static item type of the goal sink's first connection point
                    // through goalSinkNodeFluidTypes.
                    Node* node = world.get(prop->getNode(0));
                    ConnectionPoint* cp = world.get(node->getConnectionPoint(0));
                    var currentIndex =
                        Array.IndexOf(Constants.goalSinkNodeFluidTypes, cp->staticItemType);
                    // Array.IndexOf returns -1 for a type that is not in the list, and (-1 + 1)
                    // wraps to index 0. With three types, index 2 also wraps to 0.
                    var newIndex = (currentIndex + 1) % Constants.goalSinkNodeFluidTypes.Length;
                    cp->setStaticItemType(world, Constants.goalSinkNodeFluidTypes[newIndex]);
                    world.data.dirty = true;
                    break;
                }
                case InputActionType.StartEndSequence: {
                    world.data.goalData.endSequenceStarted = true;
                    world.data.dirty = true;
                    break;
                }
                // Adds one Obtainium with no condition at all.
                case InputActionType.RequestFish: {
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 1);
                    break;
                }
                case InputActionType.OpenDoor: {
                    var prop = inputActionBox.v.data.openDoor.prop.tryGet(world);
                    if (prop == null) {
                        break;
                    }

                    // The door opens only with sufficient access, and only when its requiredItem
                    // is None or at least one of that item is held. One unit of the item is
                    // consumed.
                    if (prop->data.door.hasSufficientAccess(world)) {
                        if (prop->data.door.requiredItem == InventoryItemPrototypeId.None ||
                            world.data.inventory.getCount(prop->data.door.requiredItem) != 0)
                        {
                            prop->data.door.doorOpen = true;
                            if (prop->data.door.requiredItem != InventoryItemPrototypeId.None)
                                world.data.inventory.adjustCount(prop->data.door.requiredItem, -1);
                            var sector = prop->data.door.sector;
                            var accessLevel = prop->data.door.accessLevel;
                            // The sector's highest opened access level only ever rises. A door
                            // whose level is equal to or below the recorded one leaves the record
                            // alone.
                            if (sector != SectorId.None &&
                                accessLevel > world.getHighestOpenedDoorAccessLevel(sector))
                            {
                                world.setHighestOpenedDoorAccessLevel(sector, accessLevel);
                            }
                        }
                    }
                    break;
                }
                // Only FloatingPlatform props can be locked through this case. Props of any other
                // prototype are skipped.
                case InputActionType.LockFloatingPlatform: {
                    var prop = inputActionBox.v.data.lockFloatingPlatform.prop.tryGet(world);
                    if (prop == null)
                        break;
                    if (prop->prototypeId != PropPrototypeId.FloatingPlatform)
                        break;
                    prop->data.floatingPlatform.platformLocked = true;
                    world.data.dirty = true;
                    break;
                }
                // Activates the bridge only once. An already active controller, or one without
                // sufficient access, breaks without touching the dirty flag.
                case InputActionType.ActivateLightBridge: {
                    var prop = inputActionBox.v.data.activateLightBridge.prop.tryGet(world);
                    if (prop == null)
                        break;
                    if (prop->prototypeId != PropPrototypeId.LightBridgeController)
                        break;
                    if (prop->data.lightBridgeController.active)
                        break;
                    if (!prop->data.lightBridgeController.hasSufficientAccess(world))
                        break;
                    prop->data.lightBridgeController.active = true;
                    world.data.dirty = true;
                    break;
                }
                // Adds the signed delta to the index. No bounds are applied in this case.
                case InputActionType.AdjustPortableWorkshopIndex: {
                    var prop = inputActionBox.v.data.adjustPortableWorkshopIndex.prop.tryGet(world);
                    if (prop == null)
                        break;
                    if (!PortableWorkshops.isPortableWorkshop(prop->prototypeId))
                        break;
                    prop->data.portableWorkshop.index +=
                        inputActionBox.v.data.adjustPortableWorkshopIndex.delta;
                    world.data.dirty = true;
                    break;
                }
                // Walks every slab slot, skipping unallocated entries. Each unlocked
                // FloatingPlatform whose position is inside the oriented box gets locked.
                case InputActionType.LockPlatformsInArea: {
                    if (!world.data.researchData.getUnlocked(ResearchId.Keysmith)) {
                        break;
                    }
                    var a = inputActionBox.v.data.lockPlatformsInArea;
                    for (int pi = 0; pi < world.props.slabs.size; pi++) {
                        Prop* prop = world.props.slabs.get(pi);
                        if (!prop->slabHeader.allocated) continue;
                        if (prop->prototypeId != PropPrototypeId.FloatingPlatform) continue;
                        if (prop->data.floatingPlatform.platformLocked) continue;
                        if (!OrientedBox.Contains(prop->position, a.center, a.halfExtents, a.eulerRotation)) continue;
                        prop->data.floatingPlatform.platformLocked = true;
                        world.data.dirty = true;
                    }
                    break;
                }
                case InputActionType.LinkCollector: {
                    var collector = inputActionBox.v.data.linkCollector.collector.tryGet(world);
                    var scrubber = inputActionBox.v.data.linkCollector.scrubber.tryGet(world);
                    if (collector == null || scrubber == null)
                        break;
                    PropLogic.tryLinkCollector(world, collector, scrubber);
                    break;
                }
                // The target stack must be non-empty and below maxStackSize. It grows by exactly
                // one, and the source prop is deleted.
                case InputActionType.PropToStack: {
                    var source = inputActionBox.v.data.propToStack.sourceProp.tryGet(world);
                    var stack = inputActionBox.v.data.propToStack.targetStack.tryGet(world);
                    if (source == null || stack == null)
                        break;
                    if (stack->data.stackable.stackSize == 0)
                        break;
                    if (stack->data.stackable.stackSize >= stack->data.stackable.maxStackSize)
                        break;
                    stack->data.stackable.stackSize++;
                    PropLogic.deleteProp(world, source);
                    world.data.unpackerDirty = true;
                    break;
                }
                // An amount of 0 is read as 1, and an amount larger than the stack is rejected.
                // Taking 1 from a stack of 5 leaves 4, and a stack that reaches 0 is deleted.
                case InputActionType.PropFromStack: {
                    var sourceStack = inputActionBox.v.data.propFromStack.sourceStack.tryGet(world);
                    if (sourceStack == null)
                        break;
                    if (sourceStack->data.stackable.stackSize == 0)
                        break;
                    byte amount = inputActionBox.v.data.propFromStack.amount;
                    if (amount == 0)
                        amount = 1;
                    if (amount > sourceStack->data.stackable.stackSize)
                        break;
                    // The prototype id is captured before the possible delete, because the new
                    // prop needs it afterwards.
                    PropPrototypeId prototypeId = sourceStack->prototypeId;
                    sourceStack->data.stackable.stackSize -= amount;
                    if (sourceStack->data.stackable.stackSize == 0)
                        PropLogic.deleteProp(world, sourceStack);
                    Prop* newProp = world.get(world.props.allocate(allocatorContext));
                    newProp->prototypeId = prototypeId;
                    newProp->position = inputActionBox.v.data.propFromStack.position;
                    newProp->eulerRotation = inputActionBox.v.data.propFromStack.eulerRotation;
                    PropLogic.setupProp(world, newProp, allocatorContext);
                    // Written after setupProp, so the new stack holds the amount taken out of the
                    // source.
                    newProp->data.stackable.stackSize = amount;
                    world.data.unpackerDirty = true;
                    break;
                }
                // An amount of 0 is read as 1. The sum is compared as an int, so a target of 9
                // with max 10 rejects an amount of 2 (11 > 10) instead of wrapping the byte.
                case InputActionType.StackToStack: {
                    var source = inputActionBox.v.data.stackToStack.sourceStack.tryGet(world);
                    var target = inputActionBox.v.data.stackToStack.targetStack.tryGet(world);
                    if (source == null || target == null)
                        break;
                    byte amount = inputActionBox.v.data.stackToStack.amount;
                    if (amount == 0)
                        amount = 1;
                    if (source->data.stackable.stackSize < amount)
                        break;
                    if (target->data.stackable.stackSize + amount > target->data.stackable.maxStackSize)
                        break;
                    target->data.stackable.stackSize += amount;
                    source->data.stackable.stackSize -= amount;
                    if (source->data.stackable.stackSize == 0)
                        PropLogic.deleteProp(world, source);
                    world.data.unpackerDirty = true;
                    break;
                }
                // Moves everything stored in the outlet into the Cluster count and empties the
                // outlet. An outlet with zero or negative storage is skipped.
                case InputActionType.CollectUnpackerOutlet: {
                    var outlet = inputActionBox.v.data.collectUnpackerOutlet.prop.tryGet(world);
                    if (outlet == null)
                        break;
                    int stored = outlet->data.unpackerOutlet.currentStored;
                    if (stored <= 0)
                        break;
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Cluster, stored);
                    outlet->data.unpackerOutlet.currentStored = 0;
                    break;
                }
                case InputActionType.Respawn: {
                    // For this player, the index comes from the swapped-in network manager
                    // context, not from the recorded action.
                    var playerDataIndex = allocatorContext.data.playerIndex;
                    if (playerDataIndex >= 0 && playerDataIndex < Constants.MAX_PLAYER_COUNT)
                    {
                        // The player entry is read, changed and then stored back with set. Only
                        // indices from 0 up to MAX_PLAYER_COUNT minus 1 are updated.
                        PlayerData pd = world.data.players.get(playerDataIndex);
                        pd.basicData.position = inputActionBox.v.data.respawn.respawnPosition;
                        pd.basicData.rotation = inputActionBox.v.data.respawn.respawnRotation;
                        world.data.players.set(playerDataIndex, pd);
                    }
                    // Only the local player's object is moved, and sessionActivity is notified
                    // only for the local player.
                    if (thisPlayer)
                    {
                        PiperMain.p.game.playerObject.setPosition(inputActionBox.v.data.respawn.respawnPosition,
                                                                  inputActionBox.v.data.respawn.respawnRotation);
                        PiperMain.p.sessionActivity.OnRespawn();
                    }
                    if (inputActionBox.v.data.respawn.wasted)
                    {
                        world.data.humansWasted += 1;
                    }
                    break;
                }
            }

            // Saves the context as it was advanced by this action. The next action for player 0
            // then allocates from where this one stopped.
            if (thisPlayer) {
                PiperMain.p.game.networkManager.allocatorContextData = allocatorContext.data;
            }
        }
    }

    /// <summary>
    /// Returns the ceiling of the straight-line distance between the two ends. It returns 0 when an
    /// existing point no longer resolves. From (0,0,0) to (3,4,0) costs 5, and a span of 5.1 costs
    /// 6.
    /// </summary>
    public static unsafe int calculatePipeCost(PipeTargetNetworkIdentifier a, PipeTargetNetworkIdentifier b) {
        // Resolves points in the global game world, not in a world passed by the caller.
        var world = PiperMain.p.game.world;
        Vec3f aPosLogic;
        Vec3f bPosLogic;

        if (a.isExistingPoint) {
            var connectionPoint = a.u.connectionPoint.tryGet(world);
            if (connectionPoint == null) {
                return 0;
            }
            aPosLogic = existingPointCostPosition(world, connectionPoint);
        } else {
            aPosLogic = a.u.position;
        }

        if (b.isExistingPoint) {
            var connectionPoint = b.u.connectionPoint.tryGet(world);
            if (connectionPoint == null) {
                return 0;
            }
            bPosLogic = existingPointCostPosition(world, connectionPoint);
        } else {
            bPosLogic = b.u.position;
        }

        var delta = aPosLogic - bPosLogic;
        return (int)Math.Ceiling(delta.magnitude);
    }

    /// <summary>
    /// Gives an existing point's position as PropLogic.pipeEndPosition reports it, which is the
    /// position used for cost.
    /// </summary>
    private static unsafe Vec3f existingPointCostPosition(World world, ConnectionPoint* point) {
        return PropLogic.pipeEndPosition(world, point);
    }

    /// <summary>
    /// Frees the platform only when neither link resolves, so any platform still linked to another
    /// one is kept.
    /// </summary>
    private static unsafe void garbageCollectUnusedPlatform(World world, Prop* platform) {
        if (world.tryGet(platform->data.platform.next) != null) {
            return;
        }
        if (world.tryGet(platform->data.platform.previous) != null) {
            return;
        }
        world.free(platform->getHandleToSelf());
    }

    /// <summary>
    /// Filled by add in sequence order. Reading it, sending it and clearing it are left to callers,
    /// because nothing in this class removes entries.
    /// </summary>
    public List<BoxStruct<InputAction>> myInputActions = new List<BoxStruct<InputAction>>();
    /// <summary>
    /// Starts at 1 and is only advanced by add.
    /// </summary>
    private int nextSequenceNumber = 1;
}
