/*
 * Lets the player switch into the snap-point placing mode by interacting with this object. When
 * triggered, it looks up the placing mode and the mode selector in the scene and checks that the
 * mode is one of the selector's registered modes. It then flags that the mode was entered from
 * here and jumps straight to it. The trigger is always interactable, its verb is always enabled,
 * and it supplies no tooltips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Trigger that switches the player into <see cref="SnapPlacerInteraction"/>, from
/// which snap points can be placed.
/// </summary>
public class SnapPlacerModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public string primaryVerb = "Place snap points";

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb;
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        SnapPlacerInteraction snapInteraction = FindObjectOfType<SnapPlacerInteraction>();
        InteractionModeSelector modeSelector = FindObjectOfType<InteractionModeSelector>();
        // If the mode is absent or not registered with the selector, an error is logged and the
        // current mode stays unchanged.
        if (snapInteraction == null || !modeSelector.allModes.Contains(snapInteraction))
        {
            Debug.LogError("SnapPlacerModeTrigger: SnapPlacerInteraction is missing or not in InteractionModeSelector.allModes.");
            return;
        }

        // The flag is set before SkipToMode, so it is already in place when the mode switch
        // happens.
        snapInteraction.cameFromSuperTool = true;
        modeSelector.SkipToMode(snapInteraction);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        return new List<VisualElement>();
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
    }
}
