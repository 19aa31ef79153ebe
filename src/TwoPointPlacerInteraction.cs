using UnityEngine;

// Places a prop defined by two points: the first point snaps to a surface,
// the second sets its far end. When a target rack is set, pipes to it are
// planned and dispatched together with the prop's placement.
public class TwoPointPlacerInteraction : ObjectPlacerBase
{
    // How far off the first point's plane the second point may lie; within
    // it the second point is projected onto that plane.
    private const float CoplanarTolerance = 0.05f;
    // The hologram is lifted slightly off the surface.
    private const float HologramLift = 0.01f;
    // The cached plan is rebuilt at least this often.
    private const int PlanRefreshFrames = 30;
    // Far-point movement that triggers an immediate plan recompute.
    private const float PlanMoveTolerance = 0.01f;

    // A preset first point, set before the mode is entered.
    [System.NonSerialized]
    public bool hasPresetStart;
    [System.NonSerialized]
    public Vector3 presetStartPosition;
    [System.NonSerialized]
    public Vector3 presetStartNormal;
    // 0 means the settings' default count.
    [System.NonSerialized]
    public int presetCount;

    private PropPlacementSettings _settings;
    private bool _hasFirst;
    // A preset first point can't be undone with right click.
    private bool _firstWasPreset;
    private Vector3 _firstPosition;
    private Vector3 _firstNormal;
    private int _count;

    // The rack the pipes connect to at placement, and the network reference of
    // a prop placed this event that is about to become one.
    [System.NonSerialized]
    public PropHandle connectTarget = PropHandle.Null;
    private PropHandle _targetRack = PropHandle.Null;
    private bool _hasPendingTarget;
    private PropNetworkIdentifier _pendingTarget;
    private RackBridge.Preview _preview;

    // The plan for the current (far point, count), cached so the expensive
    // planning runs on input changes and the refresh tick, not per frame.
    private RackBridge.Plan _plan;
    private Vector3 _planFar;
    private int _planCount;
    private int _planAge;

    // Layers that block placement.
    private static int _obstructionMask = -1;
    /// <summary>
    /// -1 marks the mask as not yet computed. GetMask with two layer names can never set every bit.
    /// </summary>
    private static int ObstructionMask {
        get {
            if (_obstructionMask == -1) {
                _obstructionMask = LayerMask.GetMask("Terrain", "Furniture");
            }
            return _obstructionMask;
        }
    }

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "two-point-placer-mode";
    }

    public override string GetEnglishName() { return "Two-Point Placer mode"; }

    public override void ActivateMode() {
        // If the prototype has no entry, TryGetValue leaves _settings null and the assert fails.
        Constants.propPlacementSettings.TryGetValue(currentlyPlacing, out _settings);
        SUtil.ReleaseAssert(_settings != null && _settings.twoPoint,
            $"{currentlyPlacing} has no two-point placement settings");

        base.ActivateMode();
        // A preset first point needs no click.
        _hasFirst = hasPresetStart;
        _firstWasPreset = hasPresetStart;
        _firstPosition = presetStartPosition;
        _firstNormal = presetStartNormal;
        // A preset count of 0 uses the default. With default 4, min 1 and max 8, a preset of 12
        // becomes 8.
        _count = Mathf.Clamp(presetCount > 0 ? presetCount : _settings.defaultCount,
            _settings.minCount, _settings.maxCount);
        // The presets are consumed so that a later activation without them starts clean.
        hasPresetStart = false;
        presetCount = 0;

        // The connect target is taken once per activation.
        _targetRack = connectTarget;
        // The target is cleared so that a later activation does not reuse it.
        connectTarget = PropHandle.Null;
        _hasPendingTarget = false;
        _plan = null;
        _preview = null;
        // The preview exists only when a target rack was given. Without it no plan is built and no
        // pipes are dispatched.
        if (!_targetRack.Equals(PropHandle.Null)) {
            // Reuse the connect tool's pipe preview.
            _preview = Object.FindObjectOfType<RackConnectInteraction>()?.preview;
            if (_preview == null) {
                Debug.LogError("TwoPointPlacerInteraction: connect-on-place needs a RackConnectInteraction in the scene for its pipe hologram.");
            }
        }
    }

    public override void DeactivateMode() {
        // The preview belongs to the connect tool, so it must be hidden when leaving this mode.
        _preview?.hide();
        _preview = null;
        _plan = null;
        _targetRack = PropHandle.Null;
        _hasPendingTarget = false;
        base.DeactivateMode();
    }

    public override bool ModeUpdate() {

        // Prompts are blanked every frame, and the later stages overwrite them.
        gameHud.ChangeRightClickPrompt("", true);
        gameHud.ChangeLeftClickPrompt("", true);
        gameHud.ChangeScrollWheelPrompt("", true);
        if (cameFromSuperTool) {
            gameHud.ChangeRightClickPrompt(_hasFirst && !_firstWasPreset ? "Back" : "Cancel", true);
        }

        World world = PiperMain.p.game.world;
        // This runs first so that a prop placed earlier becomes the target before this frame's
        // plan is built.
        ResolvePendingTarget(world);

        PropPrototype proto = PropPrototypes.instance[currentlyPlacing];
        int obtainium = world.data.inventory.getCount(proto.craftCostItemId);
        // This check covers only the prop itself. The pipe cost is checked later against the
        // combined total.
        bool canAfford = obtainium >= proto.craftCost;

        // A right click first undoes a clicked first point. Otherwise it exits to mode 0, but only
        // when this mode was entered from SuperTool.
        if (InputFixed.GetMouseButtonDown(1)) {
            if (_hasFirst && !_firstWasPreset) {
                _hasFirst = false;
            } else if (cameFromSuperTool) {
                FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
                return false;
            }
        }

        float scroll = InputFixed.mouseScrollDelta.y;
        if (_settings.wheelCount && scroll != 0f) {
            // Each scroll event moves the count by exactly one, whatever the delta size.
            _count = Mathf.Clamp(_count + (scroll > 0f ? 1 : -1), _settings.minCount, _settings.maxCount);
        }

        Utils.PlacementInfo placement = Utils.GetAttachSurfaceAtCursor(maxPlacementDistance);
        string surfaceError = SurfaceError(placement);
        bool hasValidSurface = surfaceError == "";
        HologramProp hologram = hologramInstance.GetComponentInChildren<HologramProp>();

        if (_settings.wheelCount) {
            gameHud.ChangeScrollWheelPrompt($"Connections: {_count}", true, "");
        }

        // On an invalid surface, the hologram and pipe preview are both hidden.
        if (!hasValidSurface) {
            _preview?.hide();
            gameHud.ChangeLeftClickPrompt("Place", false, surfaceError);
            gameHud.SetCrosshairStyle(CrosshairStyle.PlaceNotAllowed);
            hologramInstance.SetActive(false);
            return false;
        }
        hologramInstance.SetActive(true);

        if (!_hasFirst) {
            _preview?.hide();
            ShowHologram(placement.position, placement.normal, placement.position, 0);
            hologram.SetState(canAfford);
            gameHud.ChangeLeftClickPrompt("Set first point", canAfford, canAfford ? "" : "Can't afford");
            gameHud.SetCrosshairStyle(canAfford ? CrosshairStyle.PropPlace : CrosshairStyle.PlaceNotAllowed);
            if (canAfford && InputFixed.GetMouseButtonDown(0)) {
                _hasFirst = true;
                _firstWasPreset = false;
                _firstPosition = placement.position;
                _firstNormal = placement.normal;
            }
            return false;
        }

        // --- second point ---
        Vector3 far = placement.position;
        if (_settings.requireCoplanar) {
            // This is the signed distance from the first point's plane along its normal. With
            // normal (0,1,0) and the first point at y=0, a far point at y=0.03 is flattened to
            // y=0, and one at y=0.08 is rejected.
            float offPlane = Vector3.Dot(far - _firstPosition, _firstNormal);
            if (Mathf.Abs(offPlane) > CoplanarTolerance) {
                _preview?.hide();
                ShowHologram(_firstPosition, _firstNormal, far, 0);
                hologram.SetState(false);
                Reject("Points must be on the same plane");
                return false;
            }
            far -= _firstNormal * offPlane;
        }

        float length = Vector3.Distance(_firstPosition, far);
        // This can be below _count at short lengths. A value of 0 means too short.
        int effectiveCount = TwoPointProps.effectiveCount(currentlyPlacing, _count, length);
        // The hologram always shows at least one connection, even when the length is too short.
        ShowHologram(_firstPosition, _firstNormal, far, Mathf.Max(1, effectiveCount));

        if (_settings.wheelCount) {
            gameHud.ChangeScrollWheelPrompt(effectiveCount > 0 && effectiveCount < _count
                ? $"Connections: {effectiveCount} (max {effectiveCount} at this length)"
                : $"Connections: {_count}", true, "");
        }

        Quaternion rotation = ConnectorRacks.rotationFor(_firstPosition, far, _firstNormal);
        RackBridge.Plan plan = null;
        // A plan is built only when there is a preview, at least one connection and a length
        // within range.
        if (_preview != null && effectiveCount > 0 && length <= _settings.maxLength) {
            plan = UpdatePlan(world, rotation, far, effectiveCount);
            _preview.show(plan, ConnectorRacks.pipeRadius(currentlyPlacing));
        } else {
            _preview?.hide();
        }

        int pipeCost = plan?.cost() ?? 0;
        int craftTotal = proto.craftCost + pipeCost;

        // Checks run in order, and only the first failure is shown. For example, a craft cost of
        // 10 plus 6 for pipes, against 12 Obtainium, gives "Need 4 more Obtainium".
        string rejection = "";
        if (length > _settings.maxLength) {
            rejection = "Too long";
        } else if (effectiveCount < 1) {
            rejection = "Too short";
        } else if (!canAfford) {
            rejection = "Can't afford";
        } else if (craftTotal > obtainium) {
            rejection = $"Need {craftTotal - obtainium} more Obtainium";
        } else if (_settings.requireLineOfSight && !HasLineOfSight(_firstPosition, _firstNormal, far)) {
            rejection = "Line of sight blocked";
        } else if (IsObstructed(_firstPosition, _firstNormal, far)) {
            rejection = "Placement blocked";
        }
        hologram.SetState(rejection == "");
        if (rejection != "") {
            Reject(rejection);
            return false;
        }

        string prompt = plan != null && plan.pairs.Count > 0
            ? $"Place + {plan.clearCount} of {plan.pairs.Count} pipes ({craftTotal} Obtainium)"
            : "Place";
        gameHud.ChangeLeftClickPrompt(prompt);
        gameHud.SetCrosshairStyle(CrosshairStyle.PropPlace);
        if (!InputFixed.GetMouseButtonDown(0)) return false;

        PiperMain.p.game.inputActionManager.add(new PlaceTwoPointPropData {
            propPrototypeId = currentlyPlacing,
            count = (byte) effectiveCount,
            position = _firstPosition,
            eulerRotation = rotation.eulerAngles,
            farPosition = far
        });
        if (plan != null) {
            // The pipes are dispatched in the same click as the placement.
            RackBridge.dispatch(world, plan);
        }
        // The new prop needs a tick to exist and register with its network;
        // its handle arrives once its reference resolves.
        if (_preview != null) {
            // The new prop becomes the next target. Until it resolves, _targetRack is Null and
            // UpdatePlan returns an error plan.
            _pendingTarget = new PropNetworkIdentifier {
                propPrototypeId = currentlyPlacing,
                position = _firstPosition
            };
            _hasPendingTarget = true;
            _targetRack = PropHandle.Null;
        }

        // The mode returns to the first-point stage, ready to place another prop.
        _hasFirst = false;
        _firstWasPreset = false;
        _plan = null;
        _preview?.hide();
        return true;
    }

    // Adopts the just-placed prop as the pipes' destination once its network
    // reference resolves.
    private unsafe void ResolvePendingTarget(World world) {
        if (!_hasPendingTarget) return;
        // This returns null until the new prop exists, so it is polled every frame.
        Prop* prop = _pendingTarget.tryGet(world);
        if (prop == null) return;
        _targetRack = prop->getHandleToSelf();
        _hasPendingTarget = false;
        // Dropping the cached plan forces a rebuild against the new target.
        _plan = null;
    }

    private unsafe RackBridge.Plan UpdatePlan(World world, Quaternion rotation, Vector3 far, int count) {
        Prop* target = world.tryGet(_targetRack);
        if (target == null) {
            // Error plans are not cached.
            return new RackBridge.Plan { error = "Target rack is gone" };
        }
        bool movedFar = (far - _planFar).sqrMagnitude > PlanMoveTolerance * PlanMoveTolerance;
        // A cached plan is reused only if the count matches and the far point moved no more than
        // 0.01. After a rebuild it serves at most 30 calls and is rebuilt on the 31st. The age
        // only advances once the other conditions hold.
        if (_plan != null && count == _planCount && !movedFar && ++_planAge <= PlanRefreshFrames) {
            return _plan;
        }
        _plan = RackBridge.build(
            world,
            RackBridge.plannedConnectors(currentlyPlacing, _firstPosition, rotation, far, count),
            RackBridge.freeConnectors(world, target),
            ConnectorRacks.pipeType(currentlyPlacing),
            PipeMaxLength());
        _planFar = far;
        _planCount = count;
        _planAge = 0;
        return _plan;
    }

    // The connect tool sets the pipe length limit; 20 without one.
    private static float PipeMaxLength() {
        // The tool is searched for on every plan rebuild.
        RackConnectInteraction tool = Object.FindObjectOfType<RackConnectInteraction>();
        return tool != null ? tool.maxPipeLength : 20f;
    }

    private void Reject(string reason) {
        gameHud.ChangeLeftClickPrompt("Place", false, reason);
        gameHud.SetCrosshairStyle(CrosshairStyle.PlaceNotAllowed);
    }

    private string SurfaceError(Utils.PlacementInfo placement) {
        if (!placement.valid) return "Can't place here";
        string surfaceError = Utils.SurfaceError(placement.placeTypes, currentlyPlacing);
        if (surfaceError != "") return surfaceError;
        if (Utils.CheckPropUnderCursor(Vector3.Distance(Camera.main.transform.position, placement.position)) != null) return "Placement blocked";
        return "";
    }

    // When both points coincide, the camera's forward projected onto the
    // surface gives the direction.
    private void ShowHologram(Vector3 near, Vector3 normal, Vector3 far, int count) {
        Vector3 lift = normal * HologramLift;
        // This is an exact comparison. It also covers the first-point stage, where near and far
        // are passed equal.
        Vector3 farDirection = far == near
            ? near + Vector3.ProjectOnPlane(Camera.main.transform.forward, normal)
            : far;
        Quaternion rotation = ConnectorRacks.rotationFor(near, farDirection, normal);

        hologramInstance.transform.SetPositionAndRotation(near + lift, rotation);
        // The scale is reset each frame.
        hologramInstance.transform.localScale = Vector3.one;
        hologramInstance.GetComponentInChildren<TwoPointPropHologram>()
            ?.Configure(near + lift, rotation, far + lift, count);
    }

    private bool HasLineOfSight(Vector3 near, Vector3 normal, Vector3 far) {
        // Both ends are raised by the same height along the normal.
        Vector3 eyeHeight = normal * TwoPointProps.lineOfSightHeight(currentlyPlacing);
        return ReactorLinks.canSee(near + eyeHeight, far + eyeHeight);
    }

    // Box between the two points over the prop's obstruction band, rotated
    // onto the chosen plane, tested against terrain and furniture.
    private bool IsObstructed(Vector3 near, Vector3 normal, Vector3 far) {
        TwoPointProps.obstructionBand(currentlyPlacing, out float bottom, out float top);
        float halfWidth = TwoPointProps.obstructionHalfWidth(currentlyPlacing);
        Quaternion rotation = ConnectorRacks.rotationFor(near, far, normal);
        // With a band from 0.2 to 1.0 the box is centred 0.6 above the midpoint, 0.4 half-high. A
        // 6-long span gives a half-depth of 3. The 0.001 floor keeps the box from collapsing when
        // top ≤ bottom.
        Vector3 center = (near + far) * 0.5f + normal * ((bottom + top) * 0.5f);
        Vector3 halfExtents = new Vector3(halfWidth,
            Mathf.Max(0.001f, (top - bottom) * 0.5f), Vector3.Distance(near, far) * 0.5f);
        // Trigger colliders never block placement.
        return UnityEngine.Physics.CheckBox(
            center, halfExtents, rotation, ObstructionMask, QueryTriggerInteraction.Ignore);
    }
}
