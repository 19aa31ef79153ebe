/*
 * Base for the player's tool modes. SetupMode stores the UI root, finds the GameHud and disables
 * the component. ActivateMode enables it and shows the mode's name and reach; DeactivateMode
 * clears the HUD prompts and disables it again. Subclasses drive behaviour through ModeUpdate and
 * UpdateHighlight and track their target in _highlighted, changing it only through
 * ChangeHighlight.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Security.Principal;
using DG.Tweening;
using Steamworks;
using UnityEngine.Serialization;
using System.Collections.Generic;

public abstract class InteractionMode : MonoBehaviour
{
    /// <summary>
    /// NaN means no override; any other value, such as 10, replaces every mode's reach, so a mode
    /// with _interactDistance 5 then reaches 10.
    /// </summary>
    public static float interactDistanceGlobalOverride = float.NaN;

    /// <summary>
    /// Lets values serialized under the old field name load into this field.
    /// </summary>
    [FormerlySerializedAs("interactDistance")]
    public float _interactDistance = 5f;
    public float interactDistance => !float.IsNaN(interactDistanceGlobalOverride) ? interactDistanceGlobalOverride : _interactDistance;
    
    protected VisualElement uiRoot;
    protected GameHud gameHud;
    protected GameObject _highlighted;
    public bool cameFromSuperTool = false;

    public abstract ResearchId requiredResearch { get; }
    public string uiID => GetUIID();
    public string englishModeName => GetEnglishName();

    public virtual string GetUIID() => "default-mode";
    public virtual string GetEnglishName() => "Default Interaction mode";

    public virtual void SetupMode(VisualElement root)
    {
        uiRoot = root;
        gameHud = FindObjectOfType<GameHud>();
        enabled = false;
    }

    public virtual void ActivateMode()
    {
        gameHud.ChangeModeText(englishModeName);
        enabled = true;
        gameHud.SetTooltipValues(false, interactDistance);
    }

    public virtual void DeactivateMode()
    {
        gameHud.ChangeModeText("");
        gameHud.ChangeLeftClickPrompt("", true, "", false);
        gameHud.ChangeRightClickPrompt("", true, "", false);
        gameHud.ClearCrosshairProgress();
        enabled = false;
        // Reset so the flag does not carry over into the next activation.
        cameFromSuperTool = false;
    }

    public virtual void UpdateHighlight()
    {
        
    }

    public virtual bool ModeUpdate()
    {
        return false;
    }

    public virtual bool ObjectOfInterestUnderCursor()
    {
        return false;
    }

    public virtual bool TryOverrideTooltips(out List<VisualElement> tooltips) {
        tooltips = null;
        return false;
    }

    public virtual TooltipRequestTags RequestedTooltipTags => TooltipRequestTags.Normal;

    public virtual bool IsUnlocked() => PiperMain.p.game.world.data.researchData.getUnlocked(requiredResearch);

    protected void ChangeHighlight(GameObject newHighlight = null)
    {
        if (_highlighted != null)
        {
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOff();

            var interactable = _highlighted.GetComponent<IInteractable>();
            // Only timed interactables get ResetVisuals, so a half-finished hold animation does
            // not stay on an object that lost the highlight.
            if(interactable != null && interactable.interactionTime() > 0f)
                interactable.ResetVisuals();

        }
        _highlighted = newHighlight;
        if (_highlighted != null)
        {
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOn();
        }
    }
}
