/*
 * Lets the finger interaction mode highlight and use a ScreenController on the same GameObject.
 * Left clicks arrive through Interact; while highlighted, Update forwards right clicks and
 * scrolling itself. Highlighting also fills the HUD click and scroll prompts from the controller's
 * verbs and flags.
 */
using UnityEngine;

/// <summary>
/// Makes a SC highlightable.
/// </summary>
/// <remarks>
/// For sending clicks and navigating on metric and screenO
/// </remarks>
public class InteractableSCPassthrough : MonoBehaviour, IInteractable, IGetHighlighted {
    protected ScreenController target;
    private GameHud gameHud;
    private FingerInteraction fingerInteraction;
    private bool highlighted;

    private void Awake() {
        target = GetComponent<ScreenController>();
        Debug.Assert(target != null, $"{nameof(InteractableSCPassthrough)} on {gameObject.ToString()} requires {nameof(target)}", gameObject);

        // Looked up once; without a HUD, HighlightOn only sets the flag.
        gameHud = FindObjectOfType<GameHud>();
        fingerInteraction = FindObjectOfType<FingerInteraction>();
    }

    public void HighlightOn() {
        highlighted = true;
        if (gameHud == null || target == null) {
            return;
        }
        gameHud.ChangeLeftClickPrompt(target.LeftClickVerb, target.LeftClickEnabled, "");
        // Right-click and scroll prompts are blanked, not disabled, when that action is off.
        gameHud.ChangeRightClickPrompt(target.RightClickEnabled ? target.RightClickVerb : "", true, "");
        gameHud.ChangeScrollWheelPrompt(target.ScrollEnabled ? target.ScrollVerb : "", true, "");
    }

    public void HighlightOff() {
        highlighted = false;
        gameHud?.ChangeScrollWheelPrompt("", true, "");
    }
    private void Update() {
        if (!highlighted || target == null)
            return;

        // Each frame with a right-button press, and each frame with nonzero vertical scroll, sends
        // one interaction using the cached finger mode.
        if (target.RightClickEnabled && Input.GetKeyDown(KeyCode.Mouse1)) {
            target.BasicInteraction(fingerInteraction, SCInputButton.Right);
        }
        
        if (target.ScrollEnabled && Input.mouseScrollDelta.y != 0) {
            target.BasicInteraction(fingerInteraction, SCInputButton.Scroll);
        }
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = target != null ? target.LeftClickVerb : "";
        actionEnabled = target != null && target.LeftClickEnabled;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode) {
        target?.BasicInteraction(interactionMode, SCInputButton.Left);
    }

    public bool IsHighlightable(InteractionMode interactionMode) {
        // Only finger-type modes highlight it; IsInteractable then needs at least one enabled
        // action.
        return interactionMode is FingerInteraction;
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return target != null && (target.LeftClickEnabled || target.RightClickEnabled || target.ScrollEnabled);
    }
}
