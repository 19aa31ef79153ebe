using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// Interacting with this object jumps straight into collector link mode for the assigned collector.
public class LinkModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    /// The collector to link, assigned in the prefab.
    public CollectorBehaviour collector;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Link to Scrubber";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        var link = FindObjectOfType<CollectorLinkInteraction>();
        var selector = FindObjectOfType<InteractionModeSelector>();
        // The mode is switched only when the link interaction exists and is registered with the
        // selector.
        if (link == null || !selector.allModes.Contains(link))
        {
            Debug.LogError("LinkModeTrigger: CollectorLinkInteraction is missing or not in InteractionModeSelector.allModes.");
            return;
        }
        // Both fields are set before SkipToMode, so the link mode starts with this collector
        // already chosen.
        link.collector = collector.propHandle; 
        link.cameFromSuperTool = true;
        selector.SkipToMode(link);
    }

    /// <summary>
    /// Always interactable, with no error message.
    /// </summary>
    public bool IsInteractable(InteractionMode interactionMode) => true;

    public GameObject GetGameObject() => gameObject;

    // No tooltip of its own.
    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags) => new();
    public void updateTooltips(TooltipRequestTags requestedTags) { }
}
