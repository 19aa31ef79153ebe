/*
 * Lets the player pick up an existing connector rack and place it again. The primary action
 * presets TwoPointPlacerInteraction from the rack's stored ends, rotation and count, queues
 * removal of the current rack with a craft-cost refund, and then switches to the placer mode. A
 * held secondary action only queues the removal.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class RackReplaceTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public ConnectorRackBehaviour rack;
    public bool isFarEnd;

    private const float RemoveHoldTime = 1.5f;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Re-place from other end";
        actionEnabled = true;
        errorMessage = "";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        TwoPointPlacerInteraction placer = FindObjectOfType<TwoPointPlacerInteraction>();
        InteractionModeSelector selector = FindObjectOfType<InteractionModeSelector>();
        if (placer == null || !selector.allModes.Contains(placer))
        {
            Debug.LogError("RackReplaceTrigger: TwoPointPlacerInteraction is missing or not in InteractionModeSelector.allModes.");
            return;
        }

        Prop* prop = PiperMain.p.game.world.tryGet(rack.propHandle);
        if (prop == null) return;

        Vector3 nearEnd = prop->position;
        Vector3 farEnd = prop->data.connectorRack.farPos;

        placer.currentlyPlacing = prop->prototypeId;
        // Clicking the far-end trigger anchors the new placement at the near end, and the reverse,
        // so the end opposite the click stays fixed.
        placer.presetStartPosition = isFarEnd ? nearEnd : farEnd;
        // The start normal is the rack's local up axis rotated by its stored Euler angles.
        placer.presetStartNormal = Quaternion.Euler(prop->eulerRotation) * Vector3.up;
        placer.presetCount = prop->data.connectorRack.activeCount;
        placer.hasPresetStart = true;
        placer.cameFromSuperTool = true;

        // Removal goes through the input-action manager rather than being applied here; the prop
        // fields above are read before it is queued.
        PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData
        {
            prop = new PropNetworkIdentifier(prop),
        });

        selector.SkipToMode(placer);
    }

    /// <summary>
    /// Hold duration in seconds before the rack is removed.
    /// </summary>
    public float secondaryInteractionTime() => RemoveHoldTime;

    public string GetSecondaryVerb() => "Remove rack";

    public unsafe void InteractSecondary(InteractionMode interactionMode)
    {
        Prop* prop = PiperMain.p.game.world.tryGet(rack.propHandle);
        if (prop == null) return;

        PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData
        {
            prop = new PropNetworkIdentifier(prop),
        });
    }

    public bool IsInteractable(InteractionMode interactionMode) => true;

    public GameObject GetGameObject() => gameObject;

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags) => new();
    public void updateTooltips(TooltipRequestTags requestedTags) { }
}
