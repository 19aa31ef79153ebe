/*
 * Runs a three-click mode that builds a rectangular grid of snap points on the plane of the first
 * clicked surface. Each frame, ModeUpdate handles right-click back or cancel and the wheel
 * spacing, then picks a step method by _step. That method sets the HUD prompts, queues preview
 * dots and advances _step on left click. Update draws whatever dots the latest ModeUpdate left,
 * and the last step hands SnapPointSetData to SnapPointSet.TryCreate before starting over.
 */
using System.Collections.Generic;
using UnityEngine;

// Places a grid of snap points on a surface by defining a planar rectangle.
// The first click sets a corner. The second sets one axis by how far you aim
// along the surface from the corner. The third sets the other axis. The wheel
// steps the grid size.
public class SnapPlacerInteraction : InteractionMode {

    /// <summary>
    /// Farthest surface pick for the first corner; aiming in the later steps is limited by
    /// MaxCornerDistance instead.
    /// </summary>
    private const float MaxPlacementDistance = 10f;
    private const float MaxCornerDistance = 40f;
    // Clearance added to each pipe diameter.
    private const float PipeGap = 0.02f;
    /// <summary>
    /// Upper bound on grid points, checked before any dots are queued, so a preview never holds
    /// more than this.
    /// </summary>
    private const int MaxPoints = 900;

    /// <summary>
    /// Starts at index 3, the 2 m grid; NonSerialized keeps Unity from saving this start value or
    /// overriding it from the inspector.
    /// </summary>
    [System.NonSerialized]
    private int _spacingIndex = 3;

    // Spacings the wheel steps through: three pipe diameters plus the gap,
    // then open 2, 4 and 8 m grids. Computed once.
    [System.NonSerialized]
    private float[] _spacings;
    /// <summary>
    /// Built on first read and cached in _spacings; each pipe entry is the diameter plus PipeGap,
    /// so a radius of 0.1 would give 0.22.
    /// </summary>
    private float[] Spacings => _spacings ?? (_spacings = new[] {
        Constants.pipeTypeRadii[PipeType.Small] * 2f + PipeGap,
        Constants.pipeTypeRadii[PipeType.Normal] * 2f + PipeGap,
        Constants.pipeTypeRadii[PipeType.Big] * 2f + PipeGap,
        2f, 4f, 8f });

    // 0 = corner, 1 = first axis, 2 = second axis.
    private int _step;
    /// <summary>
    /// Width fixed by the step-1 click and reused as the grid width in step 2.
    /// </summary>
    private float _width;
    /// <summary>
    /// The corner and unit normal captured at step 0 define the plane that every later aim ray is
    /// intersected with.
    /// </summary>
    private Vector3 _firstPosition;
    private Vector3 _normal;
    /// <summary>
    /// _axisU points from the corner toward the aim, and _axisV is normal × axisU, so the three
    /// vectors are mutually perpendicular.
    /// </summary>
    private Vector3 _axisU;
    private Vector3 _axisV;
    /// <summary>
    /// Filled by ModeUpdate and read by Update; it is cleared at the start of each ModeUpdate, so
    /// it only ever holds the current frame's dots.
    /// </summary>
    private readonly List<Vector3> _previewPositions = new List<Vector3>();
    /// <summary>
    /// Normal and size of the last dot added; Update draws every dot with these, so all dots share
    /// one orientation and scale.
    /// </summary>
    private Vector3 _previewNormal;
    private float _previewSize;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID() { return "snap-placer-mode"; }

    public override string GetEnglishName() { return "Snap Point mode"; }

    public override void ActivateMode() {
        base.ActivateMode();
        // Resetting here means each activation starts at the corner step with nothing drawn.
        _step = 0;
        _previewPositions.Clear();
    }

    public override void DeactivateMode() {
        _step = 0;
        _previewPositions.Clear();
        base.DeactivateMode();
    }

    private void Update() {
        // Returns early when no dots were queued, for example after DeactivateMode or after a
        // rejection that adds none.
        if (_previewPositions.Count == 0) return;

        // Draw the preview dots every frame.
        SnapPointSet.ComputeAxes(_previewNormal, out Vector3 axisU, out _);
        // Only the U axis is needed for the rotation, so the V output is discarded.
        Quaternion lookDown = SnapPointSet.PlaneRotation(_previewNormal, axisU);
        Material mat = SnapPointSet.MaterialFor(PlacementTargetProvider.PlacementTypes.None);
        foreach (Vector3 position in _previewPositions) {
            // Graphics.DrawMesh renders for one frame only, which is why the dots are submitted
            // again on every Update.
            Graphics.DrawMesh(SnapPointSet.DotMesh,
                Matrix4x4.TRS(position, lookDown, Vector3.one * _previewSize),
                mat, 0);
        }
    }

    public override bool ModeUpdate() {
        _previewPositions.Clear();
        gameHud.ChangeRightClickPrompt(_step > 0 ? "Back" : "Cancel", true);
        gameHud.ChangeLeftClickPrompt("", true);
        // Right click goes back one step. At step 0 it switches the selector to mode 0 and returns
        // without running a step.
        if (InputFixed.GetMouseButtonDown(1)) {
            if (_step > 0) {
                _step--;
            } else {
                Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
                return false;
            }
        }

        float scroll = InputFixed.mouseScrollDelta.y;
        if (scroll != 0f) {
            // Moves one notch per frame whatever the scroll size, clamped to the list, so
            // scrolling up at index 5 (8 m) stays at 5.
            _spacingIndex = Mathf.Clamp(_spacingIndex + (scroll > 0f ? 1 : -1), 0, Spacings.Length - 1);
        }
        float spacing = Spacings[_spacingIndex];
        gameHud.ChangeScrollWheelPrompt($"Grid size: {spacing:0.##} m", true, "");

        // Any _step other than 0 or 1 falls through to the second-axis step.
        switch (_step) {
            case 0: return UpdateFirstCorner(spacing);
            case 1: return UpdateFirstAxis(spacing);
            default: return UpdateSecondAxis(spacing);
        }
    }

    // --- steps ----------------------------------------------------------

    private bool UpdateFirstCorner(float spacing) {
        Utils.PlacementInfo cursor = Utils.GetAttachSurfaceAtCursor(MaxPlacementDistance);
        if (!cursor.valid) {
            gameHud.ChangeLeftClickPrompt("Set first point", false, "Can't place here");
            gameHud.SetCrosshairStyle(CrosshairStyle.PlaceNotAllowed);
            return false;
        }
        // Every preview dot is lifted 5 mm along the normal so it sits just off the surface.
        AddPreviewDot(cursor.position + cursor.normal * 0.005f, cursor.normal, spacing);
        gameHud.ChangeLeftClickPrompt("Set first point", true);
        gameHud.SetCrosshairStyle(CrosshairStyle.PropPlace);
        // The corner is stored only on the frame the left button goes down; on other frames only
        // the preview is shown.
        if (!InputFixed.GetMouseButtonDown(0)) return false;
        _step = 1;
        _firstPosition = cursor.position;
        // Normalized so that _axisV comes out as a unit vector and the step-2 height is in metres.
        _normal = cursor.normal.normalized;
        return false;
    }

    // Where the aim ray meets the rectangle's plane; false (with the prompt
    // already set to the reason) when the aim misses the plane or hits it too far away.
    private bool TryAimOnPlane(out Vector3 delta) {
        delta = Vector3.zero;
        Transform cam = Camera.main.transform;
        Ray aimRay = new Ray(cam.position, cam.forward);
        Plane plane = new Plane(_normal, _firstPosition);
        // Raycast returns false when the ray is parallel to the plane or the plane is behind the
        // camera; those cases, and hits beyond MaxCornerDistance, are rejected.
        if (!plane.Raycast(aimRay, out float distance) || distance > MaxCornerDistance) {
            Reject("Aim at the plane");
            return false;
        }
        // The result lies in the plane and is measured from the first corner.
        delta = aimRay.GetPoint(distance) - _firstPosition;
        return true;
    }

    private SnapPointSetData BuildData(float width, float height, float spacing) {
        // shifted reads LeftShift on the frame the data is built, so the layout can change between
        // preview frames.
        return new SnapPointSetData {
            origin = _firstPosition, normal = _normal,
            axisU = _axisU, axisV = _axisV,
            width = width, height = height,
            spacing = spacing, shifted = Input.GetKey(KeyCode.LeftShift)
        };
    }

    // Step 1 sets the first axis: the distance aimed from the first point
    // along the surface is the rectangle's width.
    private bool UpdateFirstAxis(float spacing) {
        if (!TryAimOnPlane(out Vector3 aim)) return false;

        // Aiming 3 m from the corner gives a width of 3, and _axisU becomes the unit vector toward
        // the aim point.
        float width = aim.magnitude;
        // Below 1 mm there is no usable direction to normalize, so only the corner dot is shown.
        if (width < 0.001f) {
            AddPreviewDot(_firstPosition + _normal * 0.005f, _normal, spacing);
            Reject("Aim away from the first point");
            return false;
        }
        _axisU = aim / width;
        _axisV = Vector3.Cross(_normal, _axisU);

        // A height of 0 asks CountCells for the first row only; countV is not used in this step.
        SnapPointSetData data = BuildData(width, 0f, spacing);
        SnapPointSet.CountCells(data.width, data.height, spacing, data.shifted, out int countU, out int countV);
        if (countU < 1) {
            AddPreviewDot(_firstPosition + _normal * 0.005f, _normal, spacing);
            Reject("Too small for this grid size");
            return false;
        }
        if (countU > MaxPoints) {
            Reject($"Too many points ({countU} > {MaxPoints})");
            return false;
        }
        // Preview the first row.
        for (int u = 0; u < countU; u++) {
            AddPreviewDot(SnapPointSet.PointPosition(data, u, 0) + _normal * 0.005f, _normal, spacing);
        }
        gameHud.ChangeLeftClickPrompt("Set first axis", true);
        gameHud.SetCrosshairStyle(CrosshairStyle.PropPlace);
        if (!InputFixed.GetMouseButtonDown(0)) return false;
        // Only the width is stored; the axes keep the values computed from this frame's aim.
        _width = width;
        _step = 2;
        return false;
    }

    // Step 2 sets the rectangle's height: how far along its axis the aim ray
    // is, measured at the first point's plane.
    private bool UpdateSecondAxis(float spacing) {
        if (!TryAimOnPlane(out Vector3 aim)) return false;

        // Height is the signed distance of the aim along _axisV, so aiming across the first axis
        // gives a negative value.
        SnapPointSetData data = BuildData(_width, Vector3.Dot(aim, _axisV), spacing);
        SnapPointSet.CountCells(data.width, data.height, spacing, data.shifted, out int countU, out int countV);
        // For example, 12 by 10 cells gives 120 points and passes, while 31 by 30 gives 930, which
        // is over 900 and rejected.
        int count = countU * countV;
        if (count < 1) {
            AddPreviewDot(_firstPosition + _normal * 0.005f, _normal, spacing);
            Reject("Too small for this grid size");
            return false;
        }
        if (count > MaxPoints) {
            Reject($"Too many points ({count} > {MaxPoints})");
            return false;
        }
        for (int u = 0; u < countU; u++) {
            for (int v = 0; v < countV; v++) {
                AddPreviewDot(SnapPointSet.PointPosition(data, u, v) + _normal * 0.005f, _normal, spacing);
            }
        }
        gameHud.ChangeLeftClickPrompt($"Place {count} snap points", true);
        gameHud.SetCrosshairStyle(CrosshairStyle.PropPlace);
        if (!InputFixed.GetMouseButtonDown(0)) return false;
        // The created set is ignored, and _step returns to 0 whether TryCreate succeeds or not.
        SnapPointSet.TryCreate(data, out _);
        _step = 0;
        return false;
    }

    /// <summary>
    /// Disables the left-click prompt with the reason and shows the not-allowed crosshair; callers
    /// return false right after.
    /// </summary>
    private void Reject(string reason) {
        gameHud.ChangeLeftClickPrompt("Place snap points", false, reason);
        gameHud.SetCrosshairStyle(CrosshairStyle.PlaceNotAllowed);
    }

    private void AddPreviewDot(Vector3 position, Vector3 normal, float spacing) {
        _previewNormal = normal;
        // The dot size is half the spacing, held between 0.1 and 0.3: spacing 0.22 gives 0.11, and
        // 2 m gives 0.3.
        _previewSize = Mathf.Min(Mathf.Clamp(spacing * 0.5f, 0.1f, 1f), 0.3f);
        _previewPositions.Add(position);
    }
}
