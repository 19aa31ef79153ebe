using System.Runtime.CompilerServices;
using UnityEngine;

// Each end of a ladder has a LadderEnd script pointing at the other end of the ladder.
// If you look and interact with either end, you are transported to the destination. 
// This doesn't actually require any climbing.

public class LadderEnd : MonoBehaviour, IInteractable, IGetHighlighted {

    public string verbText = "Climb Down";

    public HologramObject highlight;
    public Transform destination;

    /// <summary>
    /// The highlight is optional here and starts hidden.
    /// </summary>
    void Awake() {
        if (highlight != null) {
            highlight.gameObject.SetActive(false);
        }
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = verbText;
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode) {
        // Only the position moves to the destination, which must be assigned.
        PiperMain.p.game.playerObject.teleport(destination.position);
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return true;
    }

    /// <summary>
    /// Both highlight methods require highlight to be assigned.
    /// </summary>
    public void HighlightOn() {
        highlight.HologramVisibility(true);
    }

    public void HighlightOff() {
        highlight.HologramVisibility(false);
    }

    /// <summary>
    /// Both interfaces resolve to this same object through explicit implementations.
    /// </summary>
    GameObject IGetHighlighted.GetGameObject() {
        return gameObject;
    }

    GameObject IInteractable.GetGameObject() {
        return gameObject;
    }
}
