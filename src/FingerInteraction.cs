/*
 * Handles point-and-click interaction: the object hit by the player's first raycast within reach
 * becomes the highlight if its IInteractable accepts this mode, and the mouse buttons act on it. A
 * left click interacts at once when interactionTime is zero; otherwise the button must be held
 * until a timer passes that time. The right button drives a separate hold for the secondary
 * interaction. Both holds share the HUD crosshair progress bar and are cancelled when the target
 * changes, stops being interactable or the button is released; DeactivateMode clears all of that
 * state.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Security.Principal;
using DG.Tweening;
using Steamworks;
using UnityEngine.Serialization;

public class FingerInteraction : InteractionMode
{
    public LayerMask interactionLayerMask;
    public LayerMask blockingLayerMask;

    public override ResearchId requiredResearch
    {
        get => ResearchId.Base;
    }

    public override string GetUIID() => "finger-mode";
    public override string GetEnglishName() => "Interaction mode";

    /// <summary>
    /// Re-checks IsInteractable at the moment of acting, so a target that no longer allows
    /// interaction is left untouched and keeps its highlight.
    /// </summary>
    protected void InteractWithHighlighted()
    {
        var interactable = _highlighted.GetComponent<IInteractable>();
        if(!interactable.IsInteractable(this))
            return;

        interactable.Interact(this);
        ChangeHighlight();
    }

    protected void UpdateInteractionUI()
    {
        // An object already being interacted with gets no prompt and falls through to the cleared
        // prompts below.
        if (_highlighted != null && _highlighted.GetComponent<IInteractable>() != null && !_highlighted.GetComponent<IInteractable>().IsBeingInteractedWith())
        {
            var interactable = _highlighted.GetComponent<IInteractable>();
            if (interactable != null && interactable.IsHighlightable(this))
            {
                string verb;
                bool interactEnabled;
                string error;
                interactable.GetPrimaryVerb(out verb, out interactEnabled, out error);
                // A positive interactionTime marks a hold interaction, so the prompt shows a
                // progress bar.
                var showProgressBar = interactable.interactionTime() > 0f;
                
                gameHud.ChangeLeftClickPrompt(verb, interactEnabled, error, showProgressBar);
                gameHud.SetCrosshairStyle(interactable.GetCrosshairStyle());
                return;
            }
        }

        gameHud.ChangeLeftClickPrompt("", true, "", false);
        gameHud.ChangeRightClickPrompt("", true, "", false);
    }

    /// <summary>
    /// Seconds the left button has been held on _holdTarget; _holdTarget is null whenever no
    /// primary hold is running.
    /// </summary>
    float time;
    IInteractable _holdTarget;

    /// <summary>
    /// The same pair for the right-button secondary hold, kept apart so the two holds can run
    /// independently.
    /// </summary>
    float _secondaryTime;
    IInteractable _secondaryTarget;

    public override void ActivateMode()
    {
        base.ActivateMode();
        UpdateInteractionUI();
        gameHud.ChangeRightClickPrompt("", true, "", false);
    }

    public override void DeactivateMode()
    {
        // A hold cut short by leaving the mode resets its target's visuals here, because no later
        // ModeUpdate will do it.
        if (_holdTarget != null)
        {
            _holdTarget.ResetVisuals();
            _holdTarget = null;
        }
        time = 0f;
        _secondaryTarget = null;
        _secondaryTime = 0f;
        gameHud.ClearCrosshairProgress();
        base.DeactivateMode();
        // Runs after base deactivation so the highlight is switched off and timed visuals are
        // reset through ChangeHighlight.
        ChangeHighlight();
    }

    public override bool ModeUpdate()
    {
        // Set when a primary hold is cancelled this frame, which blocks a new hold from starting
        // in that same frame.
        var wasHolding = false;

        UpdateHighlight();

        if(_holdTarget != null)
        {
            // A running hold ends if the highlight moved, the target no longer allows interaction,
            // or the left button was released.
            if(_highlighted == null || _highlighted.GetComponent<IInteractable>() != _holdTarget || !_holdTarget.IsInteractable(this) || !InputFixed.GetMouseButton(0))
            {
                _holdTarget.ResetVisuals();
                gameHud.ClearCrosshairProgress();
                _holdTarget = null;
                time = 0f;
                wasHolding = true;
            }
        }

        if(_highlighted != null)
        {
            var interactable = _highlighted.GetComponent<IInteractable>();
            if (interactable != null)
            {
                if (interactable.interactionTime() == 0)
                {
                    // On the click frame the object interacts and the highlight is dropped; the
                    // early return skips the secondary hold and prompt updates for that frame.
                    if (interactable.IsInteractable(this) && InputFixed.GetMouseButtonDown(0))
                    {
                        interactable.EndVisuals();
                        InteractWithHighlighted();
                        ChangeHighlight();
                        return false;
                    }
                }
                else
                {
                    if(_holdTarget == null && !wasHolding && InputFixed.GetMouseButtonDown(0) && interactable.IsInteractable(this))
                    {
                        _holdTarget = interactable;
                        time = 0f;
                        interactable.StartVisuals();
                    }

                    if(_holdTarget == interactable)
                    {
                        time += Time.deltaTime;
                        // Progress is elapsed over required time; for example, 0.3 s into a 1.2 s
                        // hold shows 0.25.
                        gameHud.SetCrosshairProgress(time/_holdTarget.interactionTime());
                        interactable.UpdateVisuals();
                    
                        // The check is strictly greater: with interactionTime 1 and 0.25 s frames,
                        // time reaches 1.0 on the fourth frame and the interaction fires on the
                        // fifth.
                        if(time > interactable.interactionTime())
                        {
                            interactable.EndVisuals();
                            gameHud.ClearCrosshairProgress();
                            InteractWithHighlighted();
                            ChangeHighlight();
                            _holdTarget = null;
                            time = 0f;
                            return false;
                        }
                    }
                }
            }
        }

        UpdateSecondaryHold();

        UpdateInteractionUI();
        return false;
    }

    void UpdateSecondaryHold()
    {
        // The secondary hold is available only when the highlighted interactable has a positive
        // secondaryInteractionTime and accepts this mode.
        var hl = _highlighted != null ? _highlighted.GetComponent<IInteractable>() : null;
        var secondaryUsable = hl != null && hl.secondaryInteractionTime() > 0f && hl.IsInteractable(this);
        var wasHolding = false;

        // cancel if we changed targets, and handle releasing early
        if(_secondaryTarget != null && (
            !secondaryUsable ||
            hl != _secondaryTarget ||
            !InputFixed.GetMouseButton(1)))
        {
            _secondaryTarget = null;
            _secondaryTime = 0f;
            gameHud.ClearCrosshairProgress();
            wasHolding = true;
        }

        if(!secondaryUsable) // early out if we don't have anything to use
            return;

        gameHud.ChangeRightClickPrompt(hl.GetSecondaryVerb(), true, "", true);

        if(_secondaryTarget == null && !wasHolding)
        {
            if(InputFixed.GetMouseButtonDown(1))
            {
                // new secondary activation
                _secondaryTarget = hl;
                _secondaryTime = 0f;
            }
        }

        if(_secondaryTarget != hl)
            return;
        
        // manage continued hold, if target is the current highlighted object
        _secondaryTime += Time.deltaTime;
        // This runs after the primary hold in ModeUpdate, so when both buttons are held this is
        // the value the crosshair is left showing.
        gameHud.SetCrosshairProgress(_secondaryTime/hl.secondaryInteractionTime());
    
        // Fires once elapsed time reaches the limit: with secondaryInteractionTime 1 and 0.25 s
        // frames it fires on the fourth frame, one frame earlier than the primary check.
        if(_secondaryTime < hl.secondaryInteractionTime())
            return;

        // reset state and do the thing
        hl.InteractSecondary(this);
        _secondaryTarget = null;
        _secondaryTime = 0f;
        gameHud.ClearCrosshairProgress();
        ChangeHighlight();
    }

    public override void UpdateHighlight()
    {
        var fp = PiperMain.p.game.playerObject;

        if (fp.raycastHitsCount > 0 && fp.raycastHits[0].distance <= interactDistance)
        {
            var hit = fp.raycastHits[0];
            var hl = hit.collider.GetComponent<IInteractable>();
            // Unlike ObjectOfInterestUnderCursor, highlighting also needs IsHighlightable to
            // accept this mode.
            if (hl != null && hl.IsHighlightable(this))
            {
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

    public override bool ObjectOfInterestUnderCursor()
    {
        var fp = PiperMain.p.game.playerObject;

        if (fp.raycastHitsCount > 0 && fp.raycastHits[0].distance <= interactDistance)
        {
            var hit = fp.raycastHits[0];
            var hl = hit.collider.GetComponent<IInteractable>();
            // Any IInteractable within reach counts here, whether or not it is highlightable or
            // currently interactable.
            if (hl != null)
            {
                return true;
            }
        }
        return false;
    }

    public override bool IsUnlocked() => true;
}
