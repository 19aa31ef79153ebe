/*
 * Lets the player start placing a copy of the prop this object sits under. Update derives a
 * Locked, CantAfford or Available state from research and cost, switches the matching child
 * objects and tweens a child light's colour, doing so only when the state changes. Interact picks
 * the placer that suits the prototype, passes it the owner's upgrade flags and switches to that
 * mode. The tooltip methods create and refresh a WorkshopTooltip for the same prototype.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class PropCopyTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    // Visual overrides
    public GameObject availableObject;
    public GameObject lockedObject;
    public GameObject cantAffordGameObject;
    public Color availableColor = Color.lawnGreen;
    public Color lockedColor = Color.red;
    public Color cantAffordColor = Color.orange;

    // Interaction
    public string primaryVerb = "Copy";
    public bool doToolTip = true;

    // Internal state
    private PropBehaviour _owner;
    private HologramState _state;
    private bool _stateApplied;
    private Tween _colorTween;
    private WorkshopTooltip _tooltip;

    /// <summary>
    /// Cached after the first parent lookup; while no owner is found, the lookup repeats on each
    /// access and WhatToPlace stays None, which leaves the trigger inert.
    /// </summary>
    private PropBehaviour Owner => _owner != null ? _owner : (_owner = GetComponentInParent<PropBehaviour>());
    private PropPrototypeId WhatToPlace => Owner != null ? Owner.PropPrototypeId : PropPrototypeId.None;
    private ResearchId EnablingResearch => Constants.GetResearchThatUnlocks(WhatToPlace);

    void OnEnable()
    {
        // Clearing the flag makes the next Update reapply the visual state even if it equals the
        // cached one.
        _stateApplied = false;
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb;
        actionEnabled = IsUnlocked();
        errorMessage = actionEnabled ? "" : "Requires research";
    }

    public void Interact(InteractionMode interactionMode)
    {
        var what = WhatToPlace;
        if (what == PropPrototypeId.None) return;

        // Placer choice: settings marked twoPoint use TwoPointPlacerInteraction, any other entry
        // in propPlacementSettings uses DistanceBasedOPI, and a prototype with no entry uses
        // ObjectPlacerInteraction.
        bool isLongProp = Constants.propPlacementSettings.TryGetValue(what, out var settings) && settings.twoPoint;
        ObjectPlacerBase objectPlacerBase = isLongProp
            ? FindObjectOfType<TwoPointPlacerInteraction>()
            : Constants.propPlacementSettings.ContainsKey(what)
                ? FindObjectOfType<DistanceBasedOPI>()
                : FindObjectOfType<ObjectPlacerInteraction>();

        var selector = FindObjectOfType<InteractionModeSelector>();
        // Logs an error and stops if no placer of that type exists or the selector does not list
        // it among its modes.
        if (objectPlacerBase == null || !selector.allModes.Contains(objectPlacerBase))
        {
            Debug.LogError($"PropCopyTrigger: no placer for {what} in InteractionModeSelector.allModes.");
            return;
        }

        objectPlacerBase.cameFromSuperTool = true;
        objectPlacerBase.currentlyPlacing = what;
        // Two-point props get an empty upgrade mask, while other props copy the owner's upgrade
        // flags.
        objectPlacerBase.copyUpgradeMask = isLongProp ? (byte)0 : Owner.UpgradeFlags;

        selector.SkipToMode(objectPlacerBase);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return IsUnlocked();
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    private bool IsUnlocked()
    {
        var what = WhatToPlace;
        // None short-circuits before the research lookup.
        return what != PropPrototypeId.None
            && PiperMain.p.game.world.data.researchData.getUnlocked(EnablingResearch);
    }

    void Update()
    {
        var what = WhatToPlace;
        if (what == PropPrototypeId.None) return;

        // Missing research gives Locked; otherwise the state is Available or CantAfford, depending
        // on whether the world can pay for the prop with the owner's upgrades.
        HologramState newState = IsUnlocked()
            ? PropLogic.canAffordCopy(PiperMain.p.game.world, what, Owner.UpgradeFlags) ? HologramState.Available : HologramState.CantAfford
            : HologramState.Locked;

        // The state is applied only on first use or on change, so the colour tween is not
        // restarted every frame.
        if (_stateApplied && newState == _state) return;
        _stateApplied = true;
        _state = newState;

        if (availableObject != null) availableObject.SetActive(newState == HologramState.Available);
        if (cantAffordGameObject != null) cantAffordGameObject.SetActive(newState == HologramState.CantAfford);
        if (lockedObject != null) lockedObject.SetActive(newState == HologramState.Locked);

        Color color = newState == HologramState.CantAfford ? cantAffordColor
            : newState == HologramState.Available ? availableColor
            : lockedColor;
        TweenColorTo(color);
    }

    private void TweenColorTo(Color color)
    {
        var light = GetComponentInChildren<Light>();
        if (light == null) return;
        // Kills the previous tween so that two tweens do not fight over the colour; SetLink ties
        // the new tween's life to the light's game object.
        _colorTween?.Kill();
        _colorTween = light
            .DOColor(color, 1f)
            .SetLink(light.gameObject);
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // With tooltips off or no owner prototype, an empty list is returned and _tooltip keeps
        // its previous value.
        if (!doToolTip || WhatToPlace == PropPrototypeId.None)
            return new List<VisualElement>();

        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return new List<VisualElement>();

        // Kept so updateTooltips can refresh it; until it is created, updateTooltips does nothing.
        _tooltip = WorkshopTooltip.Create(WhatToPlace, null, verbose: true, Owner.UpgradeFlags);
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip || (requestedTags & TooltipRequestTags.Normal) == 0) return;
        _tooltip?.Update(WhatToPlace, EnablingResearch);
    }
}
