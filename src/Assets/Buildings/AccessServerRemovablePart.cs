/*
 * A removable part of an access server prop that the player takes by holding interact. Interact
 * does not hide the part itself: it queues a CollectPartData action, and the part learns it is
 * gone from the owning prop's accessServer collected flag at partIndex. ErrorMessage checks
 * research and inventory against the multi-part collectable table, and that one check gates the
 * verb, interaction and highlight colour. updateVisualization compares the world flag with
 * wasCollected to find the moment of removal, then either finishes the locally started effect or
 * plays a remote one. resetVisualization seeds wasCollected from world state so that the next
 * update sees no change.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

/// Same as RemovablePart, but the collected state lives on the owning access server prop,
/// looked up by `partIndex`, so several of these can share one access server.
public class AccessServerRemovablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider
{
    /// <summary>
    /// Indexes both this prototype's entry list in multiPartCollectableMap and the access server's
    /// collected flags.
    /// </summary>
    public int partIndex;
    public HologramObject highlightObject;
    public ParticleSystem takenSystem;
    /// <summary>
    /// Last collected flag seen; a false-to-true change is what starts the take effect.
    /// </summary>
    private bool wasCollected;

    private Tween tween;
    /// <summary>
    /// Driven from 0 to 1 by the local tween; any nonzero value hides the tooltip and makes
    /// IsBeingInteractedWith true.
    /// </summary>
    private float progress;

    /// <summary>
    /// Effect played when a removal arrives that this client did not start; cancelled again on
    /// pooling.
    /// </summary>
    private Tween? remoteTween;
    
    public float removeTime = 0.25f;
    public int deconParticles = 1000;
    
    /// <summary>
    /// Recorded by Interact in unscaled time and passed to PartTakenEffect.IsLocalTake; negative
    /// infinity means nothing has been recorded yet.
    /// </summary>
    private float lastLocalInteractTime = float.NegativeInfinity;

    private TooltipElement _tooltip;
    
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Remove";
        errorMessage = ErrorMessage();
        // Enabled only when both checks in ErrorMessage pass and it returns the empty string.
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        PropPrototypeId prototypeId = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        CollectablePartData data = Constants.multiPartCollectableMap[prototypeId][partIndex];
        // Research is checked first, so a player missing both the research and the item sees only
        // the research message.
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(data.requiredResearchId))
            return $"Requires research {data.requiredResearchId}";
        // A neededItem of 0 means no item is required; otherwise one must be held, and this check
        // removes nothing from the inventory.
        if (data.neededItem != 0 && PiperMain.p.game.world.data.inventory.getCount(data.neededItem) == 0)
            return $"Need 1x {data.neededItem}";
        return "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        lastLocalInteractTime = Time.unscaledTime;
        // The queued action names the prop and partIndex; the collected flag changes later and
        // shows up in updateVisualization.
        PiperMain.p.game.inputActionManager.add(new CollectPartData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            partIndex = partIndex,
        });
    }

    public float interactionTime()
    {
        // The same value sets the local tween length in StartVisuals and the remote effect length
        // in updateVisualization.
        return removeTime;
    }

    public override unsafe void resetVisualization()
    {
        base.resetVisualization();
        var p = owner.GetComponent<PropBehaviour>().propHandle.p;
        // Derive from actual world state rather than a cached flag, so reloading into
        // an access server that was already partly removed keeps those parts hidden. `wasCollected`
        // makes the next updateVisualization treat the current state as no-change.
        gameObject.SetActive(!p->data.accessServer.getCollected(partIndex));
        wasCollected = p->data.accessServer.getCollected(partIndex);
    }

    public override unsafe void updateVisualization()
    {
        base.updateVisualization();
        var p = owner.GetComponent<PropBehaviour>().propHandle.p;
        bool collected = p->data.accessServer.getCollected(partIndex);
        // Only the false-to-true edge plays an effect; a true-to-false change just shows the
        // object again below.
        if (collected && !wasCollected)
        {
            // Local input already tweened this particle effect up; don't double-play it when the same
            // action comes back as a confirmed snapshot. Otherwise (a remote player removed this part)
            // play our own version of the effect here for visual fidelity.
            if (tween != null && tween.IsActive())
                EndVisuals();
            else if (!PartTakenEffect.IsLocalTake(lastLocalInteractTime))
            {
                // Any earlier remote effect is cancelled first, so two never run on the same
                // particle system.
                PartTakenEffect.Cancel(ref remoteTween, takenSystem, deconParticles);
                remoteTween = PartTakenEffect.PlayRemote(takenSystem, removeTime, deconParticles, Ease.InQuad);
            }
        }
        wasCollected = collected;
        // The object stays hidden for as long as the part is collected.
        gameObject.SetActive(!wasCollected);
    }

    public override void PrepareForPool()
    {
        base.PrepareForPool();
        // Stops a running remote effect so it does not carry over when the object is reused.
        PartTakenEffect.Cancel(ref remoteTween, takenSystem, deconParticles);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return ErrorMessage() == "";
    }

    public void HighlightOn()
    {
        if (highlightObject != null)
        {
            highlightObject.HologramVisibility(true);
            // The hologram state shows whether removal is currently allowed.
            highlightObject.SetState(ErrorMessage() == "");
        }
    }

    public void HighlightOff()
    {
        if (highlightObject != null)
        {
            highlightObject.HologramVisibility(false);
        }
    }

    public GameObject GetGameObject() => gameObject;

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Only requests with the Normal tag get a tooltip; all others get an empty list.
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return new List<VisualElement>();
        
        PropPrototypeId prototypeId = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        CollectablePartData data = Constants.multiPartCollectableMap[prototypeId][partIndex];
        // The reference is kept so that updateTooltips can hide this tooltip while removal is in
        // progress.
        _tooltip = PropRefundInfoTooltip.CreateForPart(data.name.FirstCharacterToUpper(), data);
        return new List<VisualElement>{ _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return;
        
        if (_tooltip != null)
        {
            _tooltip.style.visibility = progress > 0 ? Visibility.Hidden : Visibility.Visible;
        }
    }

    public void StartVisuals()
    {
        takenSystem.Play();
        // Eases progress from 0 to 1 as t squared; with removeTime 0.25, at 0.125 s progress is
        // 0.25.
        tween = DOTween.To(x => { progress = x; }, 0, 1, interactionTime())
            .SetEase(Ease.InQuad);
        tween.Play();
        // The highlight is dropped as soon as removal starts.
        HighlightOff();
    }

    public void EndVisuals()
    {
        // Fires sub-emitter 0 as a final burst, then clears the effect.
        takenSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        takenSystem.Stop();
        tween.Kill();
        progress = 0;
        // Pushes the reset progress of 0 to the particle effect.
        UpdateVisuals();
    }

    public void UpdateVisuals() => PartTakenEffect.SetProgress(takenSystem, progress, deconParticles);

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        // The part highlights only in FingerInteraction mode.
        return interactionMode is FingerInteraction;
    }

    public bool IsBeingInteractedWith()
    {
        return progress > 0;
    }

    public CrosshairStyle GetCrosshairStyle() => CrosshairStyle.DeconstructHold;
}
