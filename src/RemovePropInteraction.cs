/*
 * Lets the player remove refundable props. Holding LMB on the same prop for 1.5 seconds queues its
 * removal with a craft cost refund. While a prop is aimed at, a hologram copy is drawn over it at
 * 1.1 scale, and the hologram is only respawned when the prototype or upgrade flags change. The
 * hold and its crosshair gauge reset as soon as the player looks away or releases the button. If
 * the mode was entered from the super tool, RMB switches the selector back to mode 0.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;


public class RemovePropInteraction : InteractionMode
{
    public GameObject hologramInstance;

    private const float holdTime = 1.5f;
    private const float maxRemovalDistance = 20f;

    private float _holdTimer;
    private PropBehaviour _holdTarget;

    /// <summary>
    /// Together with the mask, remembers which hologram is currently spawned. Setting it to None
    /// forces a respawn on the next target.
    /// </summary>
    private PropPrototypeId _lastHologramId;
    private byte _lastHologramMask;

    public override TooltipRequestTags RequestedTooltipTags => TooltipRequestTags.PropRefund;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "remove-prop-mode";
    }

    public override string GetEnglishName()
    {
        return "Remove Mode";
    }

    public override void ActivateMode()
    {
        base.ActivateMode();
        hologramInstance.SetActive(false);
    }

    public override void DeactivateMode()
    {
        _holdTarget = null;
        _holdTimer = 0f;
        gameHud.ClearCrosshairProgress();
        hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
        hologramInstance.SetActive(false);
        _lastHologramId = PropPrototypeId.None;
        base.DeactivateMode();
    }
    public override bool ModeUpdate()
    {
        base.ModeUpdate();
        gameHud.ChangeRightClickPrompt("");
        if (cameFromSuperTool)
        {
            gameHud.ChangeRightClickPrompt("Cancel");
        }
        PropBehaviour propUnderCursor = Utils.CheckPropUnderCursor(maxRemovalDistance);
        // Props that are not refundable are treated as no target at all.
        bool hasValidTarget = propUnderCursor != null && propUnderCursor.IsRefundable;

        // the crosshair gauge has to reset the moment the player looks away or lets go of the button,
        // otherwise reaching the threshold later still deletes however long ago they gave up
        bool cancelledThisFrame = false;
        if (_holdTarget != null)
        {
            bool stillHolding = hasValidTarget && propUnderCursor == _holdTarget && InputFixed.GetMouseButton(0);
            if (!stillHolding)
            {
                _holdTarget = null;
                _holdTimer = 0f;
                gameHud.ClearCrosshairProgress();
                // Stops a new hold from starting in the same frame a hold was cancelled.
                cancelledThisFrame = true;
            }
        }

        if (hasValidTarget)
        {
            HologramProp hologram = hologramInstance.GetComponentInChildren<HologramProp>();

            byte upgradeMask = propUnderCursor.UpgradeFlags;
            // Respawning only on a change avoids rebuilding the hologram every frame the same prop
            // is aimed at.
            if (_lastHologramId != propUnderCursor.PropPrototypeId || _lastHologramMask != upgradeMask)
            {
                hologram.DestroyHologram();
                hologram.SpawnHologram(propUnderCursor.PropPrototypeId, upgradeMask);
                _lastHologramId = propUnderCursor.PropPrototypeId;
                _lastHologramMask = upgradeMask;
            }

            hologramInstance.SetActive(true);
            hologram.SetState(false);
            hologramInstance.transform.position = propUnderCursor.transform.position;
            hologramInstance.transform.rotation = propUnderCursor.transform.rotation;
            // The 1.1 scale makes the hologram enclose the prop it overlays.
            hologramInstance.transform.localScale = Vector3.one * 1.1f;

            string propName = PropPrototypes.instance[propUnderCursor.PropPrototypeId].name;
            gameHud.ChangeLeftClickPrompt($"Remove {propName}", true, "", true);
            gameHud.SetCrosshairStyle(CrosshairStyle.PropRemove);

            // A hold starts only on the frame the button is pressed. Sliding onto a prop with the
            // button already down does not start one.
            if (_holdTarget == null && !cancelledThisFrame && InputFixed.GetMouseButtonDown(0))
            {
                _holdTarget = propUnderCursor;
                _holdTimer = 0f;
            }

            if (_holdTarget == propUnderCursor)
            {
                _holdTimer += Time.deltaTime;
                // The gauge shows the held fraction. After 0.75 s the fraction is 0.5.
                gameHud.SetCrosshairProgress(_holdTimer / holdTime);

                if (_holdTimer >= holdTime)
                {
                    PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData { prop = new PropNetworkIdentifier(_holdTarget) });

                    // don't keep _holdTarget — the removal has already been requested,
                    // so continuing the hold must not request it again
                    _holdTarget = null;
                    _holdTimer = 0f;
                    // A further removal needs a fresh press, since holds only start on the press
                    // frame.
                    gameHud.ClearCrosshairProgress();
                }
            }
        }
        else
        {
            hologramInstance.SetActive(false);
            // Resetting the cached id makes the hologram respawn when a target is aimed at again.
            _lastHologramId = PropPrototypeId.None;
            gameHud.ChangeLeftClickPrompt("");
        }

        if (cameFromSuperTool && InputFixed.GetMouseButtonDown(1))
        {
            // RMB leaves the mode only when the mode was entered from the super tool.
            UnityEngine.Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
        }
        return false;
    }
}
