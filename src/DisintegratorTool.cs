/*
 * Lets the player recycle whatever the first raycast hit points at, if it has an IDisintegrate
 * component and lies within reach. Each ModeUpdate refreshes the highlight from that hit. It then
 * either disintegrates the highlighted object on a left click the object allows, or updates the
 * left-click prompt. The target is kept in the inherited _highlighted field and cleared right
 * after disintegration, so the next frame starts from a fresh raycast.
 */
using System.Security.Principal;
using DG.Tweening;
using Steamworks;
using UnityEngine;
using UnityEngine.UIElements;

public class DisintegratorTool : InteractionMode
{
    public override ResearchId requiredResearch
    {
        get => ResearchId.DisintegrationTool;
    }
    public override string GetUIID() => "disintegrator-mode";
    public override string GetEnglishName() => "Disintegrator mode";
    /// <summary>
    /// Hides the base ChangeHighlight: this version only switches IGetHighlighted on and off and
    /// never resets an interactable's hold visuals.
    /// </summary>
    protected void ChangeHighlight(GameObject newHighlight = null)
    {
        if (_highlighted != null)
        {
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOff();
        }
        _highlighted = newHighlight;
        if (_highlighted != null)
        {
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOn();
        }
    }
    public override void UpdateHighlight()
    {
        var fp = PiperMain.p.game.playerObject;

        if (fp.raycastHitsCount > 0 && fp.raycastHits[0].distance <= interactDistance)
        {
            var hit = fp.raycastHits[0];
            var hl = hit.collider.GetComponent<IDisintegrate>();
            if (hl != null)
            {
                // Compares against the object GetGameObject returns rather than the collider's
                // object, so moving between colliders that report the same object keeps the
                // highlight steady.
                if (_highlighted == null || _highlighted != hl.GetGameObject())
                {
                    ChangeHighlight(hl.GetGameObject());
                }
            }
            else
            {
                if (_highlighted != null)
                    ChangeHighlight();
            }
        }
        else
        {
            if (_highlighted != null)
                ChangeHighlight();
        }
    }

    public override bool ModeUpdate()
    {
        UpdateHighlight();

        // The bare _highlighted check uses Unity's object-to-bool conversion, which is false for
        // null or destroyed objects.
        if (InputFixed.GetKeyDown(KeyCode.Mouse0) && _highlighted &&
            _highlighted.GetComponent<IDisintegrate>() != null &&
            _highlighted.GetComponent<IDisintegrate>().CanBeDisintegrated(this))
        {
            DisintegrateHighlighted();
            return true;
        }

        UpdateInteractionUI();
        return false;
    }

    protected void UpdateInteractionUI()
    {
        if (_highlighted != null && _highlighted.GetComponent<IDisintegrate>() != null)
        {
            var interactable = _highlighted.GetComponent<IDisintegrate>();
            if (interactable != null)
            {
                var interactEnabled = interactable.CanBeDisintegrated(this);
                // The prompt stays visible but disabled when CanBeDisintegrated refuses.
                gameHud.ChangeLeftClickPrompt("Recycle", interactEnabled, "", false);
            }
        }
        else
        {
            gameHud.ChangeLeftClickPrompt("", true, "", false);
        }
    }

    protected void DisintegrateHighlighted()
    {
        _highlighted.GetComponent<IDisintegrate>().Disintegrate(this);
        ChangeHighlight();
    }
}
