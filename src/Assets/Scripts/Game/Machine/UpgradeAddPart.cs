/*
 * Lets the player install one upgrade slot on a machine by holding an interaction. ErrorMessage
 * checks the slot's research and item requirements from the prop prototype; an empty string means
 * the upgrade is allowed. That result drives the verb text, interactability and hologram colour.
 * StartVisuals, EndVisuals and ResetVisuals run a particle effect whose rate and colour follow a
 * tween of progress from 0 to 1. UpdateVisuals also hides the part once the slot is upgraded or
 * visibility is disallowed.
 */
using DG.Tweening;
using UnityEngine;

public class UpgradeAddPart : MachinePart, IInteractable, IGetHighlighted
{
    public int upgradeIndex;
    public HologramObject highlight;
    public float upgradeTime = 1;
    private Tween tween;
    /// <summary>
    /// Runs from 0 to 1 during the hold; UpdateVisuals reads it for emission rate and colour.
    /// </summary>
    private float progress;

    public ParticleSystem addSystem;

    /// <summary>
    /// Combined with the upgraded flag in UpdateVisuals; either one can hide the part.
    /// </summary>
    private bool allowedVisable = true;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = "Upgrade";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        // The upgradeIndex must be a valid index into the prototype's upgradeSlots for the owning
        // prop type.
        var requirements = PropPrototypes.instance[owner.GetComponent<PropBehaviour>().PropPrototypeId].upgradeSlots[upgradeIndex];

        // Research is checked before items, so a locked slot reports the research even when items
        // are also short.
        if (requirements.researchId != ResearchId.Base
            && !PiperMain.p.game.world.data.researchData.getUnlocked(requirements.researchId))
        {
            Constants.researchDescriptions.TryGetValue(requirements.researchId, out ResearchInfo researchInfo);
            // Falls back to the enum name when no description entry exists.
            return "Requires research: " + (researchInfo?.name ?? requirements.researchId.ToString());
        }

        // A slot needing no item passes once research is satisfied.
        if (requirements.itemType == InventoryItemPrototypeId.None)
        {
            return "";
        }
        
        string itemName = InventoryItemPrototypes.instance[requirements.itemType].name;

        if (PiperMain.p.game.world.data.inventory.getCount(requirements.itemType) < requirements.itemQuantity)
        {
            return $"Need {requirements.itemQuantity}x {itemName}";
        }

        return "";
    }

    public void Interact(InteractionMode interactionMode) {
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData(){
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            index = upgradeIndex,
            upgraded = true
        });
    }

    public float interactionTime() {
        return upgradeTime;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        // Already upgraded slots are never interactable, even if requirements are met.
        return !owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex) && ErrorMessage() == "";
    }

    public unsafe void HighlightOn() {
        if(!owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex)) {
            highlight.HologramVisibility(true);
            // The hologram state marks whether the requirements are met; nothing is shown for an
            // upgraded slot.
            highlight.SetState(ErrorMessage() == "");
        }
    }

    public void HighlightOff() {
        highlight.HologramVisibility(false);
    }

    public unsafe bool IsHighlightable(InteractionMode interactionMode)
    {
        return !owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex);
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public void StartVisuals() {
        if (this.addSystem == null)
        {
            return;
        }
        addSystem.Play();
        tween = DOTween.To(x => {
            progress = x;
        }, 0, 1, interactionTime()).SetEase(Ease.OutQuad);
        tween.Play();
    }

    public void EndVisuals() {
        if (this.addSystem == null)
        {
            return;
        }
        // Plays the completion sub-emitter before ResetVisuals stops the system.
        addSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals() {
        if (this.addSystem == null)
        {
            return;
        }
        addSystem.Stop();
        // Assumes StartVisuals created the tween; progress is then zeroed and pushed to the
        // particles.
        tween.Kill();
        progress = 0;
        UpdateVisuals();
    }

    public unsafe void UpdateVisuals() {
        bool upgraded = owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex);

        // Visibility is set before the particle null check, so parts without particles still hide.
        gameObject.SetActive(allowedVisable && !upgraded);

        if (this.addSystem == null)
        {
            return;
        }
        var emission = addSystem.emission;
        // Progress maps linearly, e.g. 0.5 gives 500 particles per second and a hue of 60.
        emission.rateOverTime = progress * 1000;
        var main = addSystem.main;
        Color c = Utils.HSVToRGB(progress * 120.0f, 1, 1);
        c.a = 0.5f;
        main.startColor = c;
    }

    public override void PrepareForPool() {
        base.PrepareForPool();
        if (this.addSystem == null)
        {
            return;
        }
        // Clears live particles so a pooled instance starts with none left over.
        this.addSystem.Clear();
        this.addSystem.Stop();
    }

    public void SetAllowVisibility(bool state) {
        allowedVisable = state;
        UpdateVisuals();
    }

    public CrosshairStyle GetCrosshairStyle() {
        return CrosshairStyle.AddPart;
    }
}
