/*
 * Switches the player into RemovePropInteraction when interacted with, flags that the switch came
 * from the super tool, and supplies a fixed tooltip that describes remove mode. The action is
 * always enabled and always interactable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class RemoveModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public string primaryVerb = "Remove";

    private InfoTooltip _tooltip;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb;
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        RemovePropInteraction mode = FindObjectOfType<RemovePropInteraction>();
        InteractionModeSelector selector = FindObjectOfType<InteractionModeSelector>();

        // The mode must be registered with the selector; otherwise the switch is abandoned with an
        // error log.
        if (!selector.allModes.Contains(mode))
        {
            Debug.LogError("RemoveModeTrigger: RemovePropInteraction is not registered in InteractionModeSelector.allModes.");
            return;
        }

        mode.cameFromSuperTool = true;
        selector.SkipToMode(mode);
    }

    public bool IsInteractable(InteractionMode interactionMode) => true;

    public GameObject GetGameObject() => gameObject;

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Only Normal tooltip requests get content; any other request receives an empty list.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return new List<VisualElement>();
        _tooltip = InfoTooltip.Create(
            "Remove Mode",
            "Hold click on a machine to remove it and refund its resources. You can also remove a movable machine using its move handle.");
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags) { }
}
