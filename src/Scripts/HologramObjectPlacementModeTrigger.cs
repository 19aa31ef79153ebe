/*
 * Placed on an interactable prop with a hologram child; each frame it checks research unlock and
 * craft cost to colour the hologram and its light, and on interaction it picks a placer mode and
 * switches to it. The placer is chosen from the prop's placement settings: a two-point placer if
 * the settings ask for one, a distance-based placer if useDistanceBased is set, and the plain
 * object placer otherwise. Tooltips show workshop information for the prop being placed.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Attached to an interac object with a "Hologram" child of a Hologram Object. When the interac happens, this object
/// grabs the ObjectPlacerInteraction and tells it to start showing the hologram.
///
/// Check upgrade or engineering item for example implementation.
/// </summary>
public class HologramObjectPlacementModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public PropPrototypeId whatToPlace;
    public ResearchId enablingResearch = ResearchId.Base;
    public Color availableColor = Color.lawnGreen;
    public Color cantAffordColor = Color.orange;
    public string primaryVerb = "Build";
    public bool doToolTip = true;
    public bool useDistanceBased;
    public HologramObject hologram;
    /// <summary>
    /// Holds -1 after OnEnable, 0 when the item is locked or unaffordable, and 1 when it is
    /// unlocked and affordable.
    /// </summary>
    public int lastState;
    Tween colorTween;
    WorkshopTooltip _tooltip;

    void OnEnable()
    {
        hologram.HologramVisibility(true);
        // Forcing -1 turns the hologram to wrong and starts no tween, because -1 matches no case;
        // it also guarantees that the next Update, which gives 0 or 1, applies its state.
        SetState(-1, force: true);
    }

    /// <summary>
    /// Keeps the unlocking research and the distance-based flag in step with the new prop, because
    /// IsInteractable, Update and Interact all read them.
    /// </summary>
    public void SetWhatToPlace(PropPrototypeId id)
    {
        whatToPlace = id;
        enablingResearch = Constants.GetResearchThatUnlocks(whatToPlace);
        useDistanceBased = Constants.propPlacementSettings.ContainsKey(id);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb ?? "";
        var world = PiperMain.p.game.world;
        var data = world.data;
        actionEnabled = data.researchData.getUnlocked(enablingResearch);
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // Decide mode based on whether this prop has any twoPoint placement settings.
        ObjectPlacerBase placer;
        // A two-point setting takes precedence over useDistanceBased.
        if (Constants.propPlacementSettings.TryGetValue(whatToPlace, out var placementSetting)
            && placementSetting.twoPoint)
        {
            placer = FindObjectOfType<TwoPointPlacerInteraction>();
        }
        else if (useDistanceBased)
        {
            var opi = FindObjectOfType<DistanceBasedOPI>();
            if (opi == null)
            {
                Debug.LogError($"HologramObjectPlacementModeTrigger: useDistanceBased is true but no DistanceBasedOPI found in scene. Add the component and register it in InteractionModeSelector.allModes.");
                return;
            }
            placer = opi;
        }
        else
        {
            placer = FindObjectOfType<ObjectPlacerInteraction>();
        }

        // These are set on the placer before the allModes check, so they stay set even when that
        // check stops the switch.
        placer.cameFromSuperTool = true;
        placer.currentlyPlacing = whatToPlace;

        var interactionModeSelector = FindObjectOfType<InteractionModeSelector>();
        if (!interactionModeSelector.allModes.Contains(placer))
        {
            Debug.LogError($"HologramObjectPlacementModeTrigger: {placer.GetType().Name} is not in InteractionModeSelector.allModes. Add it to the list in the inspector.");
            return;
        }

        interactionModeSelector.SkipToMode(placer);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        var world = PiperMain.p.game.world;
        var data = world.data;
        return data.researchData.getUnlocked(enablingResearch);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
    
    void Update()
    {
        // With no prop chosen the object switches itself off, which also stops further Update
        // calls until something activates it again.
        if (whatToPlace == default(PropPrototypeId))
        {
            gameObject.SetActive(false);
            return;
        }
        var game = PiperMain.p.game;
        var world = game.world;
        var prototype = PropPrototypes.instance[whatToPlace];
        bool unlocked = world.data.researchData.getUnlocked(enablingResearch);
        // Affordable means the count is at least the cost: a cost of 5 passes with exactly 5 in
        // the inventory and fails with 4.
        bool canAfford = world.data.inventory.getCount(prototype.craftCostItemId) >= prototype.craftCost;
        // A locked prop gets state 0, the same as one that is unlocked but too expensive.
        int newState = unlocked && canAfford ? 1 : 0;
        SetState(newState);
    }

    void SetState(int newState, bool force=false)
    {
        if (newState == lastState && !force) return;
        lastState = newState;

        // Only state 1 shows the correct material; 0 and -1 both show the wrong one.
        hologram.SetState(newState == 1);
        switch (newState)
        {
            case 0: // too broke
                TweenColorTo(cantAffordColor);
                break;
            case 1: // yay we are good
                TweenColorTo(availableColor);
                break;
        }
    }

    void TweenColorTo(Color color)
    {
        // Without a Light child no colour tween runs, but the hologram material has already been
        // set in SetState.
        if (GetComponentInChildren<Light>() == null) return;
        // The running tween is killed first, so a quick change of state never leaves two tweens
        // fighting over the light colour.
        colorTween?.Kill();
        var light = GetComponentInChildren<Light>();
        // SetLink ties the tween to the light's GameObject, so DOTween kills it when that object
        // is destroyed.
        colorTween = light.DOColor(color, 1f).SetLink(light.gameObject);
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Empty lists are returned instead of null whenever tooltips are off or the request lacks
        // the Normal tag.
        if (!doToolTip) return new List<VisualElement>();
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return new List<VisualElement>();

        // A new tooltip is created on each request, and updateTooltips refreshes only the latest
        // one.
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
