using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class MoveObjectInteraction : InteractionMode
{
    private PropNetworkIdentifier currentlyMoving;

    private PropBehaviour _movingPropBehaviour;

    private bool selectedSomething = false;

    public float interactionRange = 10.0f;

    public float rotationAmount = 37.0f;

    private PropPlacementSettings _settings;

    private bool _isStackGrab;

    private PropNetworkIdentifier _sourceStackIdentifier;

    private PropPrototypeId _stackGrabPrototype;

    private byte _stackGrabAmount;

    private HashSet<GameObject> _excludedRoots;

    private const float deleteHoldTime = 1.5f;

    private float _deleteHoldTimer;

    private IAmMovable _deleteHoldTarget;

    public GameObject movedPropPrefab;

    public GameObject stackingPropPrefab;

    private GameObject _activeHologram;

    private HologramProp _activeHologramProp;

    private HologramStack _activeHologramStack;

    private const float rotateSpeed = 6f;

    public PropPlacementDistanceVisuals distanceVisuals;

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
        distanceVisuals.Initialize(base.transform);
    }

    private void CreateHologram(PropPrototypeId prototypeId, bool forStack, byte upgradeMask = 0)
    {
        DestroyActiveHologram();
        GameObject original = forStack ? stackingPropPrefab : movedPropPrefab;
        _activeHologram = UnityEngine.Object.Instantiate(original, base.transform);
        _activeHologramProp = _activeHologram.GetComponentInChildren<HologramProp>();
        _activeHologramStack = (forStack ? _activeHologram.GetComponentInChildren<HologramStack>() : null);
        _activeHologramProp.SpawnHologram(prototypeId, upgradeMask);
    }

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

    private IAmMovable CheckMovableEndUnderCursor()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;
        if (playerObject.raycastHitsCount == 0)
        {
            return null;
        }
        RaycastHit raycastHit = playerObject.raycastHits[0];
        if ((double)raycastHit.distance > (double)interactionRange)
        {
            return null;
        }
        return ((Component)raycastHit.transform).GetComponent<IAmMovable>();
    }

    public unsafe void StartMovingPropByHandle(PropHandle handle)
    {
        Prop* prop = PiperMain.p.game.world.get(handle);
        currentlyMoving = new PropNetworkIdentifier(prop);
        selectedSomething = true;
        CreateHologram(currentlyMoving.propPrototypeId, false, (*prop).upgradeFlags);
        Constants.propPlacementSettings.TryGetValue(currentlyMoving.propPrototypeId, out _settings);
        _excludedRoots = BuildExclusionSet(handle);
    }

    private unsafe static HashSet<GameObject> BuildExclusionSet(PropHandle handle)
    {
        World world = PiperMain.p.game.world;
        Prop* prop = world.get(handle);
        HashSet<GameObject> hashSet = new HashSet<GameObject>();
        PropBehaviour propBehaviour = PiperMain.p.game.syncer.propSyncer.tryGet(handle);
        if (propBehaviour != null)
        {
            hashSet.Add(propBehaviour.gameObject);
        }
        for (int i = 0; i < (*prop).nodeCount; i++)
        {
            Node* node = world.get((*prop).getNode(i));
            for (int j = 0; j < (*node).connectionPointCount; j++)
            {
                ConnectionPointHandle connectionPoint = (*node).getConnectionPoint(j);
                ConnectionPoint* connectionPoint2 = world.get(connectionPoint);
                if (!((*connectionPoint2).connectedTo == null))
                {
                    ConnectionPair key = new ConnectionPair(world, connectionPoint, (*connectionPoint2).connectedTo);
                    PipeBody pipeBody = PiperMain.p.game.syncer.pipeSyncer.tryGet(key);
                    if (pipeBody != null)
                    {
                        hashSet.Add(pipeBody.gameObject);
                    }
                }
            }
        }
        return hashSet;
    }

    public override void UpdateHighlight()
    {
        if (!selectedSomething)
        {
            IAmMovable iAmMovable = CheckMovableEndUnderCursor();
            ChangeHighlight((iAmMovable != null) ? iAmMovable.GetGameObject() : null);
        }
    }

    public override unsafe bool ModeUpdate()
    {
        base.ModeUpdate();
        gameHud.ChangeLeftClickPrompt("", canDo: true, "");
        gameHud.ChangeRightClickPrompt("", canDo: true, "");
        if (selectedSomething && !_isStackGrab && currentlyMoving.tryGet(PiperMain.p.game.world) == null)
        {
            selectedSomething = false;
            DestroyActiveHologram();
            distanceVisuals.Cleanup();
            return false;
        }
        if (!selectedSomething)
        {
            if (cameFromSuperTool)
            {
                UnityEngine.Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            }
            IAmMovable iAmMovable = CheckMovableEndUnderCursor();
            bool flag = false;
            if (_deleteHoldTarget != null && (iAmMovable != _deleteHoldTarget || !InputFixed.GetMouseButton(1)))
            {
                _deleteHoldTarget = null;
                _deleteHoldTimer = 0f;
                gameHud.ClearCrosshairProgress();
                flag = true;
            }
            if (iAmMovable != null)
            {
                World world = PiperMain.p.game.world;
                PropHandle handle = iAmMovable.GetHandle();
                PropPrototypeId prototypeId = world.get(handle)->prototypeId;
                bool flag2 = iAmMovable is IAmStackGrabZone;
                gameHud.ChangeLeftClickPrompt(flag2 ? "Take from stack" : $"Move ({prototypeId})");
                if (iAmMovable.CanBeDeletedViaMove())
                {
                    string name = PropPrototypes.instance[prototypeId].name;
                    gameHud.ChangeRightClickPrompt("Remove " + name, canDo: true, "", true);
                    if (_deleteHoldTarget == null && !flag && InputFixed.GetMouseButtonDown(1))
                    {
                        _deleteHoldTarget = iAmMovable;
                        _deleteHoldTimer = 0f;
                    }
                    if (_deleteHoldTarget == iAmMovable)
                    {
                        _deleteHoldTimer += Time.deltaTime;
                        gameHud.SetCrosshairProgress(_deleteHoldTimer / 1.5f);
                        if (_deleteHoldTimer >= 1.5f)
                        {
                            PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData
                            {
                                prop = new PropNetworkIdentifier(Utils.getPropBehaviour(iAmMovable.GetGameObject().transform))
                            });
                            _deleteHoldTarget = null;
                            _deleteHoldTimer = 0f;
                            gameHud.ClearCrosshairProgress();
                        }
                    }
                }
                if (InputFixed.GetMouseButtonDown(0))
                {
                    if (flag2)
                    {
                        Prop* prop = world.get(handle);
                        _sourceStackIdentifier = new PropNetworkIdentifier(prop);
                        _stackGrabPrototype = prop->prototypeId;
                        int grabIndex = ((IAmStackGrabZone)iAmMovable).GetGrabIndex();
                        _stackGrabAmount = (byte)Mathf.Clamp(prop->data.stackable.stackSize - grabIndex + 1, 1, prop->data.stackable.stackSize);
                        _isStackGrab = true;
                        selectedSomething = true;
                        CreateHologram(_stackGrabPrototype, true);
                        Constants.propPlacementSettings.TryGetValue(_stackGrabPrototype, out _settings);
                        _excludedRoots = null;
                    }
                    else
                    {
                        _movingPropBehaviour = Utils.getPropBehaviour(iAmMovable.GetGameObject().transform);
                        StartMovingPropByHandle(handle);
                    }
                    ChangeHighlight(null);
                    _deleteHoldTarget = null;
                    _deleteHoldTimer = 0f;
                    gameHud.ClearCrosshairProgress();
                    return true;
                }
            }
            ChangeHighlight((iAmMovable != null) ? iAmMovable.GetGameObject() : null);
            return false;
        }
        if (selectedSomething)
        {
            gameHud.ChangeRightClickPrompt("Cancel placement");
            if (InputFixed.GetMouseButtonDown(1))
            {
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
            bool flag3 = false;
            if (_isStackGrab)
            {
                FirstPersonController playerObject = PiperMain.p.game.playerObject;
                if (playerObject.raycastHitsCount > 0 && playerObject.raycastHits[0].distance <= interactionRange)
                {
                    IAmMovable iAmMovable2 = ((Component)playerObject.raycastHits[0].transform).GetComponent<IAmMovable>();
                    StackableCrateBehaviour stackableCrateBehaviour2 = ((iAmMovable2 != null && iAmMovable2.isStackable) ? iAmMovable2.GetGameObject().GetComponent<StackableCrateBehaviour>() : null);
                    if (stackableCrateBehaviour2 != null && !stackableCrateBehaviour2.propHandle.Equals(PropHandle.Null))
                    {
                        World world2 = PiperMain.p.game.world;
                        Prop* prop2 = world2.tryGet(stackableCrateBehaviour2.propHandle);
                        Prop* prop3 = _sourceStackIdentifier.tryGet(world2);
                        if (prop2 != null && prop3 != null && prop2->prototypeId == _stackGrabPrototype && !stackableCrateBehaviour2.propHandle.Equals(prop3->getHandleToSelf()))
                        {
                            if (prop2->data.stackable.stackSize + _stackGrabAmount <= prop2->data.stackable.maxStackSize)
                            {
                                stackableCrateBehaviour = stackableCrateBehaviour2;
                            }
                            else
                            {
                                flag3 = true;
                            }
                        }
                    }
                }
            }
            if (stackableCrateBehaviour != null)
            {
                Prop* prop4 = PiperMain.p.game.world.tryGet(stackableCrateBehaviour.propHandle);
                int size = ((prop4 != null) ? prop4->data.stackable.stackSize : 0);
                _activeHologram.SetActive(value: true);
                _activeHologram.transform.position = ((Component)stackableCrateBehaviour).transform.position;
                _activeHologram.transform.rotation = ((Component)stackableCrateBehaviour).transform.rotation;
                _activeHologramStack.SetVisibleRange(size, _stackGrabAmount);
                _activeHologramProp.SetState(newState: true);
                gameHud.ChangeLeftClickPrompt("Stack");
                if (InputFixed.GetMouseButtonDown(0))
                {
                    if (prop4 != null)
                    {
                        PiperMain.p.game.inputActionManager.add(new StackToStackData
                        {
                            sourceStack = _sourceStackIdentifier,
                            targetStack = new PropNetworkIdentifier(prop4),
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
            else if (flag3)
            {
                _activeHologram.SetActive(value: false);
                gameHud.ChangeLeftClickPrompt("Stack", canDo: false, "Not enough space in stack");
            }
            else
            {
                Utils.PlacementInfo attachSurfaceAtCursor = Utils.GetAttachSurfaceAtCursor(interactionRange, _excludedRoots);
                if (!attachSurfaceAtCursor.valid)
                {
                    distanceVisuals.Cleanup();
                    _activeHologram.SetActive(value: false);
                    gameHud.ChangeLeftClickPrompt("Place", canDo: false, "Can't place here");
                    return false;
                }
                distanceVisuals.Update(attachSurfaceAtCursor.position, attachSurfaceAtCursor.normal, _settings, _movingPropBehaviour);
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
                string text = Utils.SurfaceError(attachSurfaceAtCursor.placeTypes, propPrototypeId);
                bool flag4 = text == "" && distanceVisuals.IsPlacementAllowed(attachSurfaceAtCursor.position, _settings, out text, ignore);
                Vector3 vector = attachSurfaceAtCursor.position + attachSurfaceAtCursor.normal * 0.01f;
                Quaternion rotation = Utils.ComputeHologramRotation(attachSurfaceAtCursor.normal, rotationAmount);
                if (flag4)
                {
                    List<PlacementBlock> list = PlacementCollision.Check(propPrototypeId, vector, rotation, _excludedRoots);
                    if (list.Count > 0)
                    {
                        flag4 = false;
                        text = PlacementCollision.DescribeBlock(list);
                    }
                }
                rotationAmount += InputFixed.mouseScrollDelta.y * 6f;
                _activeHologram.SetActive(value: true);
                _activeHologram.transform.position = vector;
                _activeHologram.transform.rotation = rotation;
                if (_isStackGrab)
                {
                    _activeHologramStack.SetVisibleRange(0, _stackGrabAmount);
                }
                _activeHologramProp.SetState(flag4);
                HologramInInteractionRange();
                string clickBlockedReason = (flag4 ? "" : ((text.Length > 0) ? text : "Can't place here"));
                gameHud.ChangeLeftClickPrompt("Place", flag4, clickBlockedReason);
                if (!flag4)
                {
                    return false;
                }
                if (InputFixed.GetMouseButtonDown(0))
                {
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

    private bool HologramInInteractionRange()
    {
        if (_activeHologram == null)
        {
            return false;
        }
        return Vector3.Distance(base.transform.position, _activeHologram.transform.position) < interactionRange;
    }

    public override bool ObjectOfInterestUnderCursor()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;
        return playerObject.raycastHitsCount > 0 && !(playerObject.raycastHits[0].distance > base.interactDistance) && ((Component)playerObject.raycastHits[0].collider).GetComponent<IAmMovable>() != null && ((Component)playerObject.raycastHits[0].collider).GetComponent<IAmMovable>().isSuperAccessable();
    }
}
