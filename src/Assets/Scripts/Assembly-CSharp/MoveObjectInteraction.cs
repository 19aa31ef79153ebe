/*
 * Lets the player pick up an existing prop under the crosshair and place it elsewhere, take items
 * off a stack, or remove a prop by holding the right button. ModeUpdate switches on
 * selectedSomething. With nothing selected, it raycasts for an IAmMovable, shows prompts, runs the
 * delete hold, and on a left click starts either a whole-prop move or a stack grab. Once something
 * is selected, it moves a hologram over a surface or a matching stack, checks surface type,
 * distance rules and collisions, and on a left click queues a MovePropData, PropFromStackData or
 * StackToStackData action on inputActionManager. Finishing, cancelling and DeactivateMode all
 * clear the selection fields and destroy the hologram.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class MoveObjectInteraction : InteractionMode
{
    /// <summary>
    /// Network identifier of the prop being moved. It is resolved again every frame, and the move
    /// is dropped once it no longer resolves. Stack grabs do not use it.
    /// </summary>
    private PropNetworkIdentifier currentlyMoving;

    private PropBehaviour _movingPropBehaviour;

    /// <summary>
    /// Selects which half of ModeUpdate runs: false picks a target, true places it. While it is
    /// true, TryOverrideTooltips hides all tooltips.
    /// </summary>
    private bool selectedSomething = false;

    public float interactionRange = 10.0f;

    public float rotationAmount = 37.0f;

    private PropPlacementSettings _settings;

    /// <summary>
    /// True when the selection came from an IAmStackGrabZone. Placement then uses
    /// _stackGrabPrototype and _sourceStackIdentifier instead of currentlyMoving, and the "prop
    /// vanished" check is skipped.
    /// </summary>
    private bool _isStackGrab;

    private PropNetworkIdentifier _sourceStackIdentifier;

    private PropPrototypeId _stackGrabPrototype;

    /// <summary>
    /// Number of items taken from the source stack, clamped to between 1 and the stack's size when
    /// the grab starts.
    /// </summary>
    private byte _stackGrabAmount;

    /// <summary>
    /// Objects that the surface raycast and the collision check ignore: the moved prop and the pipe
    /// bodies attached to it. It is null for stack grabs, so nothing is excluded.
    /// </summary>
    private HashSet<GameObject> _excludedRoots;

    /// <summary>
    /// Seconds the right button must stay held on one target before removal. The crosshair shows
    /// timer / 1.5, so 0.75 s held displays half progress.
    /// </summary>
    private const float deleteHoldTime = 1.5f;

    private float _deleteHoldTimer;

    /// <summary>
    /// The movable the current delete hold began on. The hold resets if the cursor leaves it or the
    /// button is released.
    /// </summary>
    private IAmMovable _deleteHoldTarget;

    public GameObject movedPropPrefab;

    public GameObject stackingPropPrefab;

    /// <summary>
    /// CreateHologram sets these three references together and DestroyActiveHologram clears them
    /// together. _activeHologramStack is non-null only for a stack-grab hologram.
    /// </summary>
    private GameObject _activeHologram;

    private HologramProp _activeHologramProp;

    private HologramStack _activeHologramStack;

    /// <summary>
    /// Multiplier on the scroll-wheel delta that is added to rotationAmount each frame.
    /// </summary>
    private const float rotateSpeed = 6f;

    public PropPlacementDistanceVisuals distanceVisuals;

    /// <summary>
    /// Shared empty list returned while a selection is active, so no tooltips are shown.
    /// </summary>
    private static readonly List<VisualElement> noTooltips = new List<VisualElement>();

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "move-mode";
    }

    public override string GetEnglishName()
    {
        return "Move Machine mode";
    }

    /// <summary>
    /// Returns true with an empty list while something is selected, and false with null otherwise.
    /// </summary>
    public override bool TryOverrideTooltips(out List<VisualElement> tooltips)
    {
        if (selectedSomething)
        {
            tooltips = noTooltips;
            return true;
        }
        tooltips = null;
        return false;
    }

    public override TooltipRequestTags RequestedTooltipTags => TooltipRequestTags.PropRefund;

    private void Awake()
    {
        // distanceVisuals must be assigned before Awake runs, because it is initialised here with
        // this object's transform.
        distanceVisuals.Initialize(base.transform);
    }

    /// <summary>
    /// Destroys any previous hologram first, so at most one exists at a time. It then instantiates
    /// the stack or single-prop prefab as a child and spawns the prototype's model with the given
    /// upgrade mask, so a moved prop shows its upgrades.
    /// </summary>
    private void CreateHologram(PropPrototypeId prototypeId, bool forStack, byte upgradeMask = 0)
    {
        DestroyActiveHologram();
        _activeHologram = UnityEngine.Object.Instantiate(forStack ? stackingPropPrefab : movedPropPrefab, base.transform);
        _activeHologramProp = _activeHologram.GetComponentInChildren<HologramProp>();
        _activeHologramStack = (forStack ? _activeHologram.GetComponentInChildren<HologramStack>() : null);
        _activeHologramProp.SpawnHologram(prototypeId, upgradeMask);
    }

    /// <summary>
    /// Can be called when no hologram exists. All three references end up null either way.
    /// </summary>
    private void DestroyActiveHologram()
    {
        if (_activeHologram != null)
        {
            UnityEngine.Object.Destroy(_activeHologram);
        }
        _activeHologram = null;
        _activeHologramProp = null;
        _activeHologramStack = null;
    }

    /// <summary>
    /// Resets selection, delete-hold, stack-grab and highlight state, so the mode starts idle the
    /// next time it is activated.
    /// </summary>
    public override void DeactivateMode()
    {
        base.DeactivateMode();
        DestroyActiveHologram();
        selectedSomething = false;
        _movingPropBehaviour = null;
        distanceVisuals.Cleanup();
        _deleteHoldTarget = null;
        _deleteHoldTimer = 0f;
        _isStackGrab = false;
        _stackGrabAmount = 0;
        _excludedRoots = null;
        gameHud.ClearCrosshairProgress();
        ChangeHighlight(null);
    }

    /// <summary>
    /// Uses only the first raycast hit from the player controller. Returns null when there are no
    /// hits, when the hit is farther than interactionRange (a hit at 12 with a range of 10 fails),
    /// or when the hit transform has no IAmMovable.
    /// </summary>
    private IAmMovable CheckMovableEndUnderCursor()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;
        if (playerObject.raycastHitsCount == 0)
        {
            return null;
        }
        RaycastHit raycastHit = playerObject.raycastHits[0];
        if (raycastHit.distance > interactionRange)
        {
            return null;
        }
        return raycastHit.transform.GetComponent<IAmMovable>();
    }

    /// <summary>
    /// Starts a whole-prop move. It records the prop's identifier and shows a hologram carrying the
    /// prop's upgradeFlags. If the prototype has no placement-settings entry, _settings is left
    /// null. It does not set _movingPropBehaviour; ModeUpdate assigns that before calling it.
    /// </summary>
    public unsafe void StartMovingPropByHandle(PropHandle handle)
    {
        Prop* prop = PiperMain.p.game.world.get(handle);
        currentlyMoving = new PropNetworkIdentifier(prop);
        selectedSomething = true;
        CreateHologram(currentlyMoving.propPrototypeId, false, prop->upgradeFlags);
        Constants.propPlacementSettings.TryGetValue(currentlyMoving.propPrototypeId, out _settings);
        _excludedRoots = BuildExclusionSet(handle);
    }

    /// <summary>
    /// Gathers the prop's synced GameObject plus the pipe body for every connected connection point
    /// on each of its nodes, so the prop's own geometry and its pipes do not block its new
    /// placement. Unconnected points and missing behaviours or pipe bodies are skipped, and the set
    /// drops a pipe reached twice.
    /// </summary>
    private unsafe static HashSet<GameObject> BuildExclusionSet(PropHandle handle)
    {
        World world = PiperMain.p.game.world;
        Prop* prop = world.get(handle);
        HashSet<GameObject> excludedRoots = new HashSet<GameObject>();
        PropBehaviour propBehaviour = PiperMain.p.game.syncer.propSyncer.tryGet(handle);
        if (propBehaviour != null)
        {
            excludedRoots.Add(propBehaviour.gameObject);
        }
        for (int i = 0; i < prop->nodeCount; i++)
        {
            Node* node = world.get(prop->getNode(i));
            for (int j = 0; j < node->connectionPointCount; j++)
            {
                ConnectionPointHandle connectionPoint = node->getConnectionPoint(j);
                ConnectionPoint* cp = world.get(connectionPoint);
                if (!(cp->connectedTo == null))
                {
                    ConnectionPair connectionPair = new ConnectionPair(world, connectionPoint, cp->connectedTo);
                    PipeBody pipeBody = PiperMain.p.game.syncer.pipeSyncer.tryGet(connectionPair);
                    if (pipeBody != null)
                    {
                        excludedRoots.Add(pipeBody.gameObject);
                    }
                }
            }
        }
        return excludedRoots;
    }

    /// <summary>
    /// Only follows the cursor while nothing is carried; during placement the highlight is left as
    /// ModeUpdate set it.
    /// </summary>
    public override void UpdateHighlight()
    {
        if (!selectedSomething)
        {
            IAmMovable iAmMovable = CheckMovableEndUnderCursor();
            ChangeHighlight((iAmMovable != null) ? iAmMovable.GetGameObject() : null);
        }
    }

    /// <summary>
    /// Returns true only on the frame a selection starts or is cancelled. Completed placements,
    /// stacking and idle frames return false.
    /// </summary>
    public override unsafe bool ModeUpdate()
    {
        base.ModeUpdate();
        // Prompts are blanked every frame, so only the ones set later in this frame are shown.
        gameHud.ChangeLeftClickPrompt("", canDo: true, "");
        gameHud.ChangeRightClickPrompt("", canDo: true, "");
        // If the moved prop no longer resolves in the world, the selection is abandoned before any
        // placement logic can use it.
        if (selectedSomething && !_isStackGrab && currentlyMoving.tryGet(PiperMain.p.game.world) == null)
        {
            selectedSomething = false;
            DestroyActiveHologram();
            distanceVisuals.Cleanup();
            return false;
        }
        if (!selectedSomething)
        {
            // With nothing selected, a mode reached from the super tool hands control back to mode
            // 0.
            if (cameFromSuperTool)
            {
                UnityEngine.Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            }
            IAmMovable iAmMovable = CheckMovableEndUnderCursor();
            bool deleteHoldReset = false;
            // A hold ends when the cursor reaches a different movable or the right button is up.
            // deleteHoldReset stops a new hold from starting on the same frame.
            if (_deleteHoldTarget != null && (iAmMovable != _deleteHoldTarget || !InputFixed.GetMouseButton(1)))
            {
                _deleteHoldTarget = null;
                _deleteHoldTimer = 0f;
                gameHud.ClearCrosshairProgress();
                deleteHoldReset = true;
            }
            if (iAmMovable != null)
            {
                World world = PiperMain.p.game.world;
                PropHandle handle = iAmMovable.GetHandle();
                // Assumes the handle from the movable resolves. Its prototype is used for the move
                // prompt and for the removal name.
                PropPrototypeId prototypeId = world.get(handle)->prototypeId;
                bool isStackGrabZone = iAmMovable is IAmStackGrabZone;
                gameHud.ChangeLeftClickPrompt(isStackGrabZone ? "Take from stack" : $"Move ({prototypeId})");
                // Movables that refuse deletion show no remove prompt and never start a hold.
                if (iAmMovable.CanBeDeletedViaMove())
                {
                    string name = PropPrototypes.instance[prototypeId].name;
                    gameHud.ChangeRightClickPrompt("Remove " + name, canDo: true, "", true);
                    // A hold starts only on the frame the button goes down. Dragging an
                    // already-held button onto a prop does not begin a removal.
                    if (_deleteHoldTarget == null && !deleteHoldReset && InputFixed.GetMouseButtonDown(1))
                    {
                        _deleteHoldTarget = iAmMovable;
                        _deleteHoldTimer = 0f;
                    }
                    if (_deleteHoldTarget == iAmMovable)
                    {
                        // Time accumulates only while the same target stays under a held button.
                        // At 60 fps, about 90 frames reach 1.5 s.
                        _deleteHoldTimer += Time.deltaTime;
                        gameHud.SetCrosshairProgress(_deleteHoldTimer / deleteHoldTime);
                        if (_deleteHoldTimer >= deleteHoldTime)
                        {
                            // Removal is queued as an input action carrying a refund, with the
                            // identifier built from the PropBehaviour found on the hit object's
                            // transform.
                            PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData
                            {
                                prop = new PropNetworkIdentifier(Utils.getPropBehaviour(iAmMovable.GetGameObject().transform))
                            });
                            // Cleared after firing, so another removal needs a fresh press.
                            _deleteHoldTarget = null;
                            _deleteHoldTimer = 0f;
                            gameHud.ClearCrosshairProgress();
                        }
                    }
                }
                if (InputFixed.GetMouseButtonDown(0))
                {
                    if (isStackGrabZone)
                    {
                        Prop* prop = world.get(handle);
                        _sourceStackIdentifier = new PropNetworkIdentifier(prop);
                        _stackGrabPrototype = prop->prototypeId;
                        // Amount taken is stackSize - grabIndex + 1, clamped to between 1 and
                        // stackSize. For a stack of 5, index 1 takes 5, index 2 takes 4, and index
                        // 7 gives -1, which becomes 1.
                        int grabIndex = ((IAmStackGrabZone)iAmMovable).GetGrabIndex();
                        _stackGrabAmount = (byte)Mathf.Clamp(prop->data.stackable.stackSize - grabIndex + 1, 1, prop->data.stackable.stackSize);
                        _isStackGrab = true;
                        selectedSomething = true;
                        CreateHologram(_stackGrabPrototype, true);
                        Constants.propPlacementSettings.TryGetValue(_stackGrabPrototype, out _settings);
                        // No exclusion set for stack grabs, because the source stack stays where
                        // it is.
                        _excludedRoots = null;
                    }
                    else
                    {
                        // Set before StartMovingPropByHandle because that method leaves it
                        // untouched. distanceVisuals.Update later reads it.
                        _movingPropBehaviour = Utils.getPropBehaviour(iAmMovable.GetGameObject().transform);
                        StartMovingPropByHandle(handle);
                    }
                    // Clears the highlight and any pending delete hold, so the right button now
                    // means cancel.
                    ChangeHighlight(null);
                    _deleteHoldTarget = null;
                    _deleteHoldTimer = 0f;
                    gameHud.ClearCrosshairProgress();
                    return true;
                }
            }
            // While idle, the highlight follows whatever movable is under the cursor.
            ChangeHighlight((iAmMovable != null) ? iAmMovable.GetGameObject() : null);
            return false;
        }
        if (selectedSomething)
        {
            gameHud.ChangeRightClickPrompt("Cancel placement");
            if (InputFixed.GetMouseButtonDown(1))
            {
                // Cancelling resets the same selection state as DeactivateMode, but the mode stays
                // active.
                selectedSomething = false;
                _movingPropBehaviour = null;
                _isStackGrab = false;
                _stackGrabAmount = 0;
                _excludedRoots = null;
                DestroyActiveHologram();
                distanceVisuals.Cleanup();
                ChangeHighlight(null);
                return true;
            }
            StackableCrateBehaviour stackableCrateBehaviour = null;
            bool targetStackFull = false;
            // While carrying stack items, looks for a different stack of the same prototype under
            // the cursor within range to merge into.
            if (_isStackGrab)
            {
                FirstPersonController playerObject = PiperMain.p.game.playerObject;
                if (playerObject.raycastHitsCount > 0 && playerObject.raycastHits[0].distance <= interactionRange)
                {
                    IAmMovable movableUnderCursor = playerObject.raycastHits[0].transform.GetComponent<IAmMovable>();
                    StackableCrateBehaviour crateUnderCursor = ((movableUnderCursor != null && movableUnderCursor.isStackable) ? movableUnderCursor.GetGameObject().GetComponent<StackableCrateBehaviour>() : null);
                    if (crateUnderCursor != null && !crateUnderCursor.propHandle.Equals(PropHandle.Null))
                    {
                        World world = PiperMain.p.game.world;
                        Prop* targetStack = world.tryGet(crateUnderCursor.propHandle);
                        Prop* sourceStack = _sourceStackIdentifier.tryGet(world);
                        // The target must resolve, share the grabbed prototype, and not be the
                        // source stack; a source that no longer resolves disables stacking.
                        if (targetStack != null && sourceStack != null && targetStack->prototypeId == _stackGrabPrototype && !crateUnderCursor.propHandle.Equals(sourceStack->getHandleToSelf()))
                        {
                            // Capacity check: a target holding 8 of a maximum 10 accepts 2 grabbed
                            // items (8 + 2 = 10) but not 3 (11 > 10). Three marks the target full.
                            if (targetStack->data.stackable.stackSize + _stackGrabAmount <= targetStack->data.stackable.maxStackSize)
                            {
                                stackableCrateBehaviour = crateUnderCursor;
                            }
                            else
                            {
                                targetStackFull = true;
                            }
                        }
                    }
                }
            }
            if (stackableCrateBehaviour != null)
            {
                Prop* targetProp = PiperMain.p.game.world.tryGet(stackableCrateBehaviour.propHandle);
                int size = ((targetProp != null) ? targetProp->data.stackable.stackSize : 0);
                _activeHologram.SetActive(value: true);
                // The hologram snaps to the target crate's transform, and the stack hologram is
                // given the target's current size and the grabbed amount.
                _activeHologram.transform.position = stackableCrateBehaviour.transform.position;
                _activeHologram.transform.rotation = stackableCrateBehaviour.transform.rotation;
                _activeHologramStack.SetVisibleRange(size, _stackGrabAmount);
                _activeHologramProp.SetState(newState: true);
                gameHud.ChangeLeftClickPrompt("Stack");
                if (InputFixed.GetMouseButtonDown(0))
                {
                    // A target that fails to resolve here queues nothing, but the selection is
                    // still cleared below.
                    if (targetProp != null)
                    {
                        PiperMain.p.game.inputActionManager.add(new StackToStackData
                        {
                            sourceStack = _sourceStackIdentifier,
                            targetStack = new PropNetworkIdentifier(targetProp),
                            amount = _stackGrabAmount
                        });
                    }
                    distanceVisuals.Cleanup();
                    ChangeHighlight(null);
                    currentlyMoving = default(PropNetworkIdentifier);
                    _movingPropBehaviour = null;
                    _isStackGrab = false;
                    _stackGrabAmount = 0;
                    _excludedRoots = null;
                    DestroyActiveHologram();
                    selectedSomething = false;
                }
            }
            else if (targetStackFull)
            {
                // Pointing at a matching but full stack hides the hologram and blocks the click.
                // There is no fallback to surface placement while the cursor is on it.
                _activeHologram.SetActive(value: false);
                gameHud.ChangeLeftClickPrompt("Stack", canDo: false, "Not enough space in stack");
            }
            else
            {
                // Surface placement, used by prop moves and by stack grabs not aimed at a stack.
                // The raycast skips _excludedRoots.
                Utils.PlacementInfo attachSurfaceAtCursor = Utils.GetAttachSurfaceAtCursor(interactionRange, _excludedRoots);
                if (!attachSurfaceAtCursor.valid)
                {
                    distanceVisuals.Cleanup();
                    _activeHologram.SetActive(value: false);
                    gameHud.ChangeLeftClickPrompt("Place", canDo: false, "Can't place here");
                    return false;
                }
                distanceVisuals.Update(attachSurfaceAtCursor.position, attachSurfaceAtCursor.normal, _settings, _movingPropBehaviour);
                // The moving prop's own handle is passed as the handle to ignore in the distance
                // check, so the prop is not measured against itself. Stack grabs pass
                // PropHandle.Null.
                PropHandle ignore = PropHandle.Null;
                if (!_isStackGrab)
                {
                    Prop* movingProp = currentlyMoving.tryGet(PiperMain.p.game.world);
                    if (movingProp != null)
                    {
                        ignore = movingProp->getHandleToSelf();
                    }
                }
                PropPrototypeId propPrototypeId = (_isStackGrab ? _stackGrabPrototype : currentlyMoving.propPrototypeId);
                string placementError = Utils.SurfaceError(attachSurfaceAtCursor.placeTypes, propPrototypeId);
                // The surface-type error is checked first. The distance rule runs only when it is
                // empty, so the surface message is kept.
                bool placementAllowed = placementError == "" && distanceVisuals.IsPlacementAllowed(attachSurfaceAtCursor.position, _settings, out placementError, ignore);
                // The hologram sits 0.01 above the surface along its normal.
                Vector3 hologramPosition = attachSurfaceAtCursor.position + attachSurfaceAtCursor.normal * 0.01f;
                Quaternion rotation = Utils.ComputeHologramRotation(attachSurfaceAtCursor.normal, rotationAmount);
                if (placementAllowed)
                {
                    // The collision test runs only when the earlier checks pass, and it ignores
                    // the same roots as the raycast.
                    List<PlacementBlock> placementBlocks = PlacementCollision.Check(propPrototypeId, hologramPosition, rotation, _excludedRoots);
                    if (placementBlocks.Count > 0)
                    {
                        placementAllowed = false;
                        placementError = PlacementCollision.DescribeBlock(placementBlocks);
                    }
                }
                // Rotation was already computed for this frame, so a scroll input shows up on the
                // next frame.
                rotationAmount += InputFixed.mouseScrollDelta.y * rotateSpeed;
                _activeHologram.SetActive(value: true);
                _activeHologram.transform.position = hologramPosition;
                _activeHologram.transform.rotation = rotation;
                if (_isStackGrab)
                {
                    _activeHologramStack.SetVisibleRange(0, _stackGrabAmount);
                }
                _activeHologramProp.SetState(placementAllowed);
                HologramInInteractionRange();
                // If the check failed without a message, "Can't place here" is shown instead.
                string clickBlockedReason = (placementAllowed ? "" : ((placementError.Length > 0) ? placementError : "Can't place here"));
                gameHud.ChangeLeftClickPrompt("Place", placementAllowed, clickBlockedReason);
                if (!placementAllowed)
                {
                    return false;
                }
                if (InputFixed.GetMouseButtonDown(0))
                {
                    // The queued position is the raw surface point without the 0.01 offset. The
                    // rotation is read back from the hologram's euler angles.
                    if (_isStackGrab)
                    {
                        PiperMain.p.game.inputActionManager.add(new PropFromStackData
                        {
                            sourceStack = _sourceStackIdentifier,
                            position = (Vec3f)attachSurfaceAtCursor.position,
                            eulerRotation = (Vec3f)_activeHologram.transform.eulerAngles,
                            amount = _stackGrabAmount
                        });
                    }
                    else
                    {
                        PiperMain.p.game.inputActionManager.add(new MovePropData
                        {
                            prop = currentlyMoving,
                            position = (Vec3f)attachSurfaceAtCursor.position,
                            eulerRotation = (Vec3f)_activeHologram.transform.eulerAngles
                        });
                    }
                    // After queuing, every selection field is reset and the mode returns to
                    // picking.
                    distanceVisuals.Cleanup();
                    ChangeHighlight(null);
                    currentlyMoving = default(PropNetworkIdentifier);
                    _movingPropBehaviour = null;
                    _isStackGrab = false;
                    _stackGrabAmount = 0;
                    _excludedRoots = null;
                    DestroyActiveHologram();
                    selectedSomething = false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// False with no hologram. Otherwise it compares the distance from this mode's transform to the
    /// hologram against interactionRange.
    /// </summary>
    private bool HologramInInteractionRange()
    {
        if (_activeHologram == null)
        {
            return false;
        }
        return Vector3.Distance(base.transform.position, _activeHologram.transform.position) < interactionRange;
    }

    /// <summary>
    /// Uses the inherited interactDistance rather than interactionRange, and looks up IAmMovable on
    /// the hit collider. It is true only if that movable reports isSuperAccessable, which defaults
    /// to false.
    /// </summary>
    public override bool ObjectOfInterestUnderCursor()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;
        return playerObject.raycastHitsCount > 0 && !(playerObject.raycastHits[0].distance > base.interactDistance) && playerObject.raycastHits[0].collider.GetComponent<IAmMovable>() != null && playerObject.raycastHits[0].collider.GetComponent<IAmMovable>().isSuperAccessable();
    }
}
