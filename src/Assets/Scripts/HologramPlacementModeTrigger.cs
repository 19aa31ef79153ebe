/*
 * Shows a hologram of a placeable prop whose look tracks whether its unlocking research is done
 * and whether the inventory covers its craft cost, and on interaction hands the prop to a
 * placement mode. Update polls ComputeState every frame, and RefreshState pushes any change to
 * both tri-state holograms, the locked object and the child light's colour. SetWhatToPlace spawns
 * the hologram, derives the research and placer choice, and forces a refresh. Disabling destroys
 * the hologram and clears whatToPlace, so a later re-enable switches itself off in Update.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class HologramPlacementModeTrigger : MonoBehaviour, IInteractable, TooltipProvider, IGetHighlighted
{
    public PropPrototypeId whatToPlace;
    public ResearchId enablingResearch = ResearchId.Base;
    public bool useDistanceBased;

    public HologramPropTriState hologram;

    public Color availableColor = Color.lawnGreen;
    public Color cantAffordColor = Color.orange;
    public Color lockedColor = new(0.9f, 0.15f, 0.15f, 1f);

    public string primaryVerb = "Build";
    public bool doToolTip =true;

    /// <summary>
    /// Last state pushed to the visuals; RefreshState compares against it, so an unchanged state
    /// costs only a ComputeState call.
    /// </summary>
    public HologramState lastState;

    Tween colorTween;

    public Transform rotateTarget;
    public float rotateDegreesPerSecond;

    public GameObject highlightObject;
    public HologramObjectTriState highlightHologram;

    public GameObject lockedObject;

    WorkshopTooltip _tooltip;
    bool _highlighted;

    void OnEnable()
    {
        // force bypasses the lastState check, so the light colour and locked object are reapplied
        // on every enable.
        SetHighlighted(false);
        RefreshState(force: true);
    }

    void OnDisable()
    {
        hologram.DestroyHologram();
        whatToPlace = PropPrototypeId.None; // so Update bails out
    }

    public void SetWhatToPlace(PropPrototypeId id)
    {
        whatToPlace = id;
        hologram.SpawnHologram(id);
        enablingResearch = Constants.GetResearchThatUnlocks(whatToPlace);
        // Props with placement settings use the distance-based placer in Interact unless their
        // settings ask for two-point.
        useDistanceBased = Constants.propPlacementSettings.ContainsKey(id);
        RefreshState(force: true);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)

    {
        text = primaryVerb ?? "";
        WorldData world = PiperMain.p.game.world.data;
        actionEnabled = world.researchData.getUnlocked(enablingResearch);
        errorMessage = actionEnabled ? "" :"Requires research";
    }
    
    public void Interact(InteractionMode interactionMode)
    {
        // Figure out which placer will handle this prop.
        ObjectPlacerBase placer;
        // Two-point settings take priority over useDistanceBased; props with no settings fall
        // through to the default ObjectPlacerInteraction.
        if (Constants.propPlacementSettings.TryGetValue(whatToPlace, out var settings) && settings.twoPoint)
        {
            placer = FindObjectOfType<TwoPointPlacerInteraction>();
        }
        else if (useDistanceBased)
        {
            var distanceBased = FindObjectOfType<DistanceBasedOPI>();
            if (distanceBased == null)
            {
                Debug.LogError("HologramPlacementModeTrigger: useDistanceBased is true but no DistanceBasedOPI found in scene. Add the component and register it in InteractionModeSelector.allModes.");
                return;
            }
            placer = distanceBased;
        }
        else placer = FindObjectOfType<ObjectPlacerInteraction>();

        placer.cameFromSuperTool = true;
        placer.currentlyPlacing = whatToPlace;

        // Validate the typed placer is actually registered in allModes before switching to it
        var selector = FindObjectOfType<InteractionModeSelector>();
        if (!selector.allModes.Contains(placer))
        {
            Debug.LogError($"HologramPlacementModeTrigger: {placer.GetType().Name} is not in InteractionModeSelector.allModes. Add it to the list in the inspector.");
            return;
        }

        selector.SkipToMode(placer);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        WorldData world = PiperMain.p.game.world.data;
        return world.researchData.getUnlocked(enablingResearch);
    }
    public GameObject GetGameObject() { return gameObject; }

    void Update()
    {
        // None comes from OnDisable or from never having a prop; the object turns itself off
        // instead of looking up a missing prototype.
        if (whatToPlace == PropPrototypeId.None)
        {
            gameObject.SetActive(false);
            return;
        }

        RefreshState();

        // Self-rotate only when the player isn't looking at it.
        if (!_highlighted && rotateTarget != null && rotateDegreesPerSecond != 0f)
            rotateTarget.Rotate(Vector3.up, rotateDegreesPerSecond * Time.deltaTime, Space.World);
    }

    public void HighlightOn() => SetHighlighted(true);
    public void HighlightOff() => SetHighlighted(false);

    void SetHighlighted(bool highlighted)
    {
        _highlighted = highlighted;
        if (highlightObject != null) highlightObject.SetActive(highlighted);
    }

    /// <summary>
    /// Research is checked first, so a locked prop reads Locked even if affordable; with craftCost
    /// 5 and 3 items in inventory, an unlocked prop is CantAfford.
    /// </summary>
    HologramState ComputeState()
    {
        WorldData data = PiperMain.p.game.world.data;

        if (!data.researchData.getUnlocked(enablingResearch))
            return HologramState.Locked;

        PropPrototype proto = PropPrototypes.instance[whatToPlace];
        if (data.inventory.getCount(proto.craftCostItemId) < proto.craftCost)
            return HologramState.CantAfford;

        return HologramState.Available;
    }

    void RefreshState(bool force = false)
    {
        if (whatToPlace == PropPrototypeId.None) return;

        HologramState state = ComputeState();
        // Without force, an unchanged state returns here, so the colour tween is not restarted
        // every frame.
        if (state == lastState && !force) return;
        lastState = state;

        hologram.SetPlacementState(state);
        // Only the highlight hologram is passed force; the main hologram's SetPlacementState still
        // ignores a state equal to its own.
        if (highlightHologram != null) highlightHologram.SetPlacementState(state, force: force);

        ApplyLockedObject(state == HologramState.Locked);

        switch (state)
        {
            case HologramState.Available:  TweenColorTo(availableColor); break;
            case HologramState.CantAfford: TweenColorTo(cantAffordColor); break;
            case HologramState.Locked:     TweenColorTo(lockedColor); break;
        }
    }

    void ApplyLockedObject(bool locked)
    {
        if (lockedObject == null) return;
        lockedObject.SetActive(locked);
        // The spawned hologram hides while the locked object shows, and the reverse; nothing
        // changes when lockedObject is unset.
        if (hologram.lastHologram != null)
            hologram.lastHologram.SetActive(!locked);
    }

    void TweenColorTo(Color color)
    {
        // With no child Light there is nothing to tint, so the colour step is skipped.
        if (GetComponentInChildren<Light>() == null) return;
        // Killing the previous tween keeps two colour tweens from fighting over the same light.
        colorTween?.Kill();
        Light light = GetComponentInChildren<Light>();
        // SetLink ties the tween to the light's GameObject, so destroying that object kills the
        // tween.
        colorTween = light.DOColor(color, 1f).SetLink(light.gameObject);
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip) return new List<VisualElement>();
        // Only requests carrying the Normal flag get content; the bit test ignores any other flags
        // set.
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return new List<VisualElement>();
        // The tooltip is kept so updateTooltips can refresh it with the current prop and research.
        _tooltip = WorkshopTooltip.Create(whatToPlace);
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip) return;
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return;
        _tooltip?.Update(whatToPlace, enablingResearch);
    }
}
