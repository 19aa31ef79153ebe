/*
 * Contract for objects that FingerInteraction can act on. Only four members must be implemented;
 * the rest default to an instant, primary-only interaction with no visuals.
 */
using UnityEngine;

public interface IInteractable
{
    void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage);
    void Interact(InteractionMode interactionMode);
    bool IsInteractable(InteractionMode interactionMode);
    GameObject GetGameObject();

    bool IsHighlightable(InteractionMode interactionMode) => interactionMode is FingerInteraction;
    /// <summary>
    /// Zero means a single click interacts; a positive value turns the interaction into a timed
    /// hold.
    /// </summary>
    float interactionTime() => 0f;
    float secondaryInteractionTime() => 0f;
    string GetSecondaryVerb() => "";
    void InteractSecondary(InteractionMode interactionMode){}

    CrosshairStyle GetCrosshairStyle() => CrosshairStyle.Interact;
    void StartVisuals() { }
    void UpdateVisuals() { }
    void EndVisuals() { }
    void ResetVisuals() { }
    bool IsBeingInteractedWith() => false;
}
