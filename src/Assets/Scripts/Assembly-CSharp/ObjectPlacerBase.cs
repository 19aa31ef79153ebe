/*
 * Abstract base for modes that place a new prop of currentlyPlacing. ActivateMode spawns the
 * hologram and builds the tooltips. Each ModeUpdate finds a surface, then runs the surface-type
 * check, the subclass's IsPlacementAllowed, a prop-under-cursor check and a collision check, and
 * updates the prompts, crosshair and hologram. A left click on a valid, affordable spot calls
 * DispatchPlacement. Subclasses adjust behaviour through the virtual hooks: OnPlacementUpdate,
 * IsPlacementAllowed, OnDeactivateCleanup, BuildOverrideTooltips and DispatchPlacement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public abstract class ObjectPlacerBase : InteractionMode
{
    /// <summary>
    /// Must be assigned and contain a HologramProp, which every use looks up with
    /// GetComponentInChildren.
    /// </summary>
    public GameObject hologramInstance;

    protected int currentPlaceableIndex;

    public PropPrototypeId currentlyPlacing;

    /// <summary>
    /// Zero places at normal cost. A non-zero mask places a copy with those upgrades, and it feeds
    /// the affordability check, the hologram and the tooltip. DeactivateMode resets it to 0.
    /// </summary>
    public byte copyUpgradeMask;

    public float maxPlacementDistance = 10f;

    public float rotationAmount = 37f;

    private const float rotateSpeed = 6f;

    protected WorkshopTooltip _workshopTooltip;

    private List<VisualElement> _overrideTooltips;

    /// <summary>
    /// currentlyPlacing and copyUpgradeMask must be set before activation, because the hologram and
    /// tooltips are built from them here.
    /// </summary>
    public override void ActivateMode()
    {
        Debug.Log(GetEnglishName() + " activated");
        base.ActivateMode();
        hologramInstance.GetComponentInChildren<HologramProp>().SpawnHologram(currentlyPlacing, copyUpgradeMask);
        _overrideTooltips = BuildOverrideTooltips();
    }

    /// <summary>
    /// Destroys the hologram model, runs the subclass cleanup, and disables this component.
    /// </summary>
    public override void DeactivateMode()
    {
        base.DeactivateMode();
        hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
        OnDeactivateCleanup();
        copyUpgradeMask = 0;
        _overrideTooltips = null;
        base.enabled = false;
    }

    /// <summary>
    /// Always overrides the tooltips, refreshing them first.
    /// </summary>
    public override bool TryOverrideTooltips(out List<VisualElement> tooltips)
    {
        UpdateOverrideTooltips();
        tooltips = _overrideTooltips;
        return true;
    }

    protected virtual List<VisualElement> BuildOverrideTooltips()
    {
        _workshopTooltip = WorkshopTooltip.Create(currentlyPlacing, null, false, copyUpgradeMask);
        return new List<VisualElement> { _workshopTooltip };
    }

    /// <summary>
    /// The null-conditional guards overrides of BuildOverrideTooltips that never create
    /// _workshopTooltip.
    /// </summary>
    protected virtual void UpdateOverrideTooltips()
    {
        _workshopTooltip?.Update(currentlyPlacing, Constants.GetResearchThatUnlocks(currentlyPlacing));
    }

    /// <summary>
    /// Returns true only on the frame a placement is dispatched.
    /// </summary>
    public override bool ModeUpdate()
    {
        base.ModeUpdate();
        gameHud.ChangeRightClickPrompt("", canDo: true, "");
        gameHud.ChangeLeftClickPrompt("", canDo: true, "");
        gameHud.ChangeScrollWheelPrompt("", canDo: true);
        if (cameFromSuperTool)
        {
            gameHud.ChangeRightClickPrompt("Cancel");
        }
        bool canAfford = PropLogic.canAffordCopy(PiperMain.p.game.world, currentlyPlacing, copyUpgradeMask);
        Utils.PlacementInfo attachSurfaceAtCursor = Utils.GetAttachSurfaceAtCursor(maxPlacementDistance);
        // Called even when the surface is invalid, so subclasses can update or clear previews
        // every frame.
        OnPlacementUpdate(attachSurfaceAtCursor);
        bool placementAllowed = true;
        string placementError = "";
        if (attachSurfaceAtCursor.valid)
        {
            placementError = Utils.SurfaceError(attachSurfaceAtCursor.placeTypes, currentlyPlacing);
            placementAllowed = placementError == "" && IsPlacementAllowed(attachSurfaceAtCursor, out placementError);
            // Passes the camera-to-surface distance as the range, so a prop found under the cursor
            // within that distance blocks placement.
            if (placementAllowed && Utils.CheckPropUnderCursor(Vector3.Distance(Camera.main.transform.position, attachSurfaceAtCursor.position)) != null)
            {
                placementAllowed = false;
                placementError = "Placement blocked";
            }
            if (placementAllowed)
            {
                Vector3 position = attachSurfaceAtCursor.position + attachSurfaceAtCursor.normal * 0.01f;
                Quaternion quat = Utils.ComputeHologramRotation(attachSurfaceAtCursor.normal, rotationAmount);
                // Uses the rotation from before this frame's scroll input, while the hologram
                // below shows the updated one.
                List<PlacementBlock> placementBlocks = PlacementCollision.Check(currentlyPlacing, position, quat);
                if (placementBlocks.Count > 0)
                {
                    placementAllowed = false;
                    placementError = PlacementCollision.DescribeBlock(placementBlocks);
                }
            }
        }
        bool canPlace = attachSurfaceAtCursor.valid && canAfford && placementAllowed;
        // Affordability wins over placement errors: unaffordable and on a bad surface shows "Can't
        // afford".
        string clickBlockedReason = (canAfford ? ((!placementAllowed) ? placementError : "") : "Can't afford");
        gameHud.ChangeLeftClickPrompt("Place", canPlace, clickBlockedReason);
        gameHud.SetCrosshairStyle(canPlace ? CrosshairStyle.Placement : CrosshairStyle.PlacementCantPlace);
        hologramInstance.GetComponentInChildren<HologramProp>().SetState(canAfford && placementAllowed);
        // From the super tool, a right click hands control back to mode 0 instead of placing.
        if (cameFromSuperTool && InputFixed.GetMouseButtonDown(1))
        {
            UnityEngine.Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            return false;
        }
        // Without a surface, the earlier prompt is replaced and the hologram is hidden.
        if (!attachSurfaceAtCursor.valid)
        {
            gameHud.ChangeLeftClickPrompt("Place", canDo: false, "Can't place here");
            hologramInstance.SetActive(value: false);
            return false;
        }
        gameHud.ChangeScrollWheelPrompt("Rotate");
        rotationAmount += InputFixed.mouseScrollDelta.y * rotateSpeed;
        hologramInstance.SetActive(value: true);
        hologramInstance.transform.position = attachSurfaceAtCursor.position + attachSurfaceAtCursor.normal * 0.01f;
        hologramInstance.transform.rotation = Utils.ComputeHologramRotation(attachSurfaceAtCursor.normal, rotationAmount);
        hologramInstance.transform.localScale = Vector3.one;
        // The hologram stays visible in its blocked state, but clicks are ignored.
        if (!placementAllowed || !canAfford)
        {
            return false;
        }
        if (InputFixed.GetMouseButtonDown(0))
        {
            DispatchPlacement(attachSurfaceAtCursor);
            return true;
        }
        return false;
    }

    protected virtual bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
    {
        reason = "";
        return true;
    }

    protected virtual void OnPlacementUpdate(Utils.PlacementInfo placement)
    {
    }

    protected virtual void OnDeactivateCleanup()
    {
    }

    /// <summary>
    /// A non-zero upgrade mask queues a copy placement with that mask; otherwise a cost-paying
    /// placement is queued. Either way, the raw surface point and the hologram's euler angles are
    /// used.
    /// </summary>
    protected virtual void DispatchPlacement(Utils.PlacementInfo placement)
    {
        if (copyUpgradeMask != 0)
        {
            PiperMain.p.game.inputActionManager.add(new PlacePropCopyData
            {
                propPrototypeId = currentlyPlacing,
                position = (Vec3f)placement.position,
                eulerRotation = (Vec3f)hologramInstance.transform.eulerAngles,
                upgradeMask = copyUpgradeMask
            });
        }
        else
        {
            PiperMain.p.game.inputActionManager.add(new PlacePropWithCostData
            {
                propPrototypeId = currentlyPlacing,
                position = (Vec3f)placement.position,
                eulerRotation = (Vec3f)hologramInstance.transform.eulerAngles
            });
        }
    }
}
