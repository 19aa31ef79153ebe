/*
 * Lets the player remove one part of a multi-part prop by holding interact. ErrorMessage, built
 * from the part's research and item needs, drives the verb, IsInteractable and the highlight
 * state. StartVisuals runs a 0-to-1 progress tween over removeTime, and UpdateVisuals feeds that
 * progress to the particle system. Interact hands the part to the owner's MultiPartCollectable.
 * PlayRemoteTakenEffect, when the part is collected, ends a local hold's visuals, or plays a
 * standalone effect for a take made elsewhere.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

/// A removable piece of a MultiPartCollectable prop, numbered `partIndex` in Constants.multiPartCollectableMap.
/// Holding the click on it takes it (and the parts in `alsoTakes`) through its owner's CollectPart, with a particle
/// effect; the owner hides it once the prop's multiPart data has it collected.
public class CollectablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider
{
    public int partIndex;
    public int[] alsoTakes = new int[0];
    public HologramObject highlightObject;
    public ParticleSystem takenSystem;
    public float removeTime = 0.25f;
    public int deconParticles = 1000;

    private Tween tween;
    private Tween remoteTween;
    private float progress;
    private float lastLocalInteractTime = float.NegativeInfinity;
    private TooltipElement _tooltip;

    /// <summary>
    /// Looked up on every access by the owner's prop prototype and partIndex, so each read costs a
    /// GetComponent and always reflects the current map.
    /// </summary>
    private CollectablePartData Data => Constants.multiPartCollectableMap[owner.GetComponent<PropBehaviour>().PropPrototypeId][partIndex];

    // A fresh view of the prop: nothing playing, nothing highlighted.
    public void Init()
    {
        PartTakenEffect.Cancel(ref remoteTween, takenSystem, deconParticles);
        tween.Kill();
        progress = 0;
        lastLocalInteractTime = float.NegativeInfinity;
        HighlightOff();
    }

    public string ErrorMessage()
    {
        // An empty result means the part can be taken. Research is checked first, so a part
        // lacking both research and item reports only the research.
        CollectablePartData data = Data;
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(data.requiredResearchId))
            return $"Requires research {data.requiredResearchId}";
        // A neededItem of 0 means no item is needed. Only a count of exactly 0 fails, since one
        // item is asked for.
        if (data.neededItem != 0 && PiperMain.p.game.world.data.inventory.getCount(data.neededItem) == 0)
            return $"Need 1x {data.neededItem}";
        return "";
    }

    // This part and the ones that come away with it, those not collected yet.
    public unsafe int[] GetCollectedIndexes()
    {
        Prop* prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        // partIndex is always included without the collected check that alsoTakes entries get. For
        // example, alsoTakes {3, 4} with 4 already collected gives {partIndex, 3}.
        var indexes = new List<int> { partIndex };
        foreach (int index in alsoTakes)
        {
            if (!prop->data.multiPart.getCollected(index)) indexes.Add(index);
        }
        return indexes.ToArray();
    }

    // The prop has this part collected: the end of this player's own hold, or another player's take.
    public void PlayRemoteTakenEffect()
    {
        // An active tween means this client's own hold is still running, so the hold's visuals
        // finish instead of a second effect starting.
        if (tween.IsActive())
        {
            EndVisuals();
        }
        else if (!PartTakenEffect.IsLocalTake(lastLocalInteractTime))
        {
            // Cancelling first keeps a new remote effect from stacking on one still playing.
            PartTakenEffect.Cancel(ref remoteTween, takenSystem, deconParticles);
            remoteTween = PartTakenEffect.PlayRemote(takenSystem, removeTime, deconParticles, Ease.InQuad);
        }
    }

    public override void PrepareForPool()
    {
        base.PrepareForPool();
        // Stops any remote effect so it doesn't carry over when the pooled object is reused.
        PartTakenEffect.Cancel(ref remoteTween, takenSystem, deconParticles);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Remove";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // Lets PlayRemoteTakenEffect tell a take this player just made from another player's.
        lastLocalInteractTime = Time.unscaledTime;
        owner.GetComponent<MultiPartCollectable>().CollectPart(this);
    }

    public bool IsInteractable(InteractionMode interactionMode) => ErrorMessage() == "";

    public bool IsHighlightable(InteractionMode interactionMode) => interactionMode is FingerInteraction;

    public float interactionTime() => removeTime;

    public CrosshairStyle GetCrosshairStyle() => CrosshairStyle.DeconstructHold;

    public GameObject GetGameObject() => gameObject;

    public void HighlightOn()
    {
        if (highlightObject != null)
        {
            highlightObject.HologramVisibility(true);
            // The hologram's state shows whether the part can be taken right now.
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

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Only Normal-tagged requests get a tooltip; any other tags get an empty list.
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return new List<VisualElement>();
        CollectablePartData data = Data;
        // Kept so updateTooltips can hide it during a hold.
        _tooltip = PropRefundInfoTooltip.CreateForPart(data.name.FirstCharacterToUpper(), data);
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return;
        if (_tooltip != null)
        {
            // Hidden while a hold is in progress, and shown again once ResetVisuals puts progress
            // back to 0.
            _tooltip.style.visibility = progress > 0 ? Visibility.Hidden : Visibility.Visible;
        }
    }

    public void StartVisuals()
    {
        takenSystem.Play();
        // Writes progress from 0 to 1 over removeTime with an InQuad ease; UpdateVisuals and
        // IsBeingInteractedWith both read that value.
        tween = DOTween.To(x => { progress = x; }, 0, 1, interactionTime()).SetEase(Ease.InQuad);
        tween.Play();
        HighlightOff();
    }

    public void UpdateVisuals() => PartTakenEffect.SetProgress(takenSystem, progress, deconParticles);

    public void EndVisuals()
    {
        // Fires sub-emitter 0 before the reset stops the system.
        takenSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        takenSystem.Stop();
        tween.Kill();
        progress = 0;
        // Pushes the zeroed progress to the particles, so the effect clears and
        // IsBeingInteractedWith turns false.
        UpdateVisuals();
    }

    public bool IsBeingInteractedWith() => progress > 0;
}
