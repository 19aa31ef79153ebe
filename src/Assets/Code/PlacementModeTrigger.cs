/*
 * Drives an in-world build trigger for one prop prototype. Each frame Update works out a state
 * from the research unlock and the inventory count, and SetState shows the matching child object
 * and tweens a child light to that state's color. Interacting picks a placer mode from the
 * prototype's placement settings or the useDistanceBased flag, sets the prototype it will place,
 * and asks the InteractionModeSelector to switch to it. Tooltips show the prop's cost and the
 * research it needs.
 */
using UnityEngine;
using UnityEngine.UIElements;
using DG.Tweening;
using System.Collections.Generic;

public class PlacementModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public PropPrototypeId whatToPlace;
    public ResearchId enablingResearch = ResearchId.Base;

    public Color availableColor = Color.lawnGreen;
    public Color lockedColor = Color.red;
    public Color cantAffordColor = Color.orange;

    public bool useDistanceBased = false;

    public string primaryVerb = "Build";

    public GameObject availableObject;
    public GameObject lockedObject;
    public GameObject cantAffordGameObject;
    /// <summary>
    /// Last state passed to SetState: 0 locked, 1 can't afford, 2 available, or -1 after the forced
    /// call in OnEnable.
    /// </summary>
    public int lastState;

    public bool doToolTip = true;

    private Tween colorTween;

    private void OnEnable()
    {
        // -1 matches no state, so every indicator object is hidden and no tween starts until the
        // first Update sets the real state.
        SetState(-1, true);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb ?? "";
        WorldData world = PiperMain.p.game.world.data;
        // Only research enables the action; cost is not checked here, so a can't-afford trigger
        // still reports the verb as enabled.
        actionEnabled = world.researchData.getUnlocked(enablingResearch);
        errorMessage = "";
    }


    public void Interact(InteractionMode interactionMode)
    {
        ObjectPlacerBase mode;
        // Two-point settings take priority over useDistanceBased; a prototype with no settings
        // entry goes to the distance-based branch or the default branch.
        if (Constants.propPlacementSettings.TryGetValue(whatToPlace, out PropPlacementSettings settings) && settings.twoPoint)
            mode = FindObjectOfType<TwoPointPlacerInteraction>();
        else if (useDistanceBased)
        {
            DistanceBasedOPI distanceMode = FindObjectOfType<DistanceBasedOPI>();
            if (distanceMode == null)
            {
                Debug.LogError("PlacementModeTrigger: useDistanceBased is true but no DistanceBasedOPI found in scene. Add the component and register it in InteractionModeSelector.allModes.");
                return;
            }
            mode = distanceMode;
        }
        else
            mode = FindObjectOfType<ObjectPlacerInteraction>();

        mode.cameFromSuperTool = true;
        mode.currentlyPlacing = whatToPlace;

        InteractionModeSelector selector = FindObjectOfType<InteractionModeSelector>();
        // This check runs after the placer's fields are set, so those fields keep their new values
        // when the method returns early here.
        if (!selector.allModes.Contains((InteractionMode)mode))
        {
            Debug.LogError("PlacementModeTrigger: " + mode.GetType().Name + " is not in InteractionModeSelector.allModes. Add it to the list in the inspector.");
            return;
        }
        selector.SkipToMode((InteractionMode)mode);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        WorldData world = PiperMain.p.game.world.data;
        return world.researchData.getUnlocked(enablingResearch);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    void Update()
    {
        World world = PiperMain.p.game.world;
        PropPrototype prototype = PropPrototypes.instance[whatToPlace];

        // A locked trigger gives 0 whatever the inventory holds; an unlocked one gives 2 when
        // count >= craftCost, otherwise 1 (for example, cost 5 with 4 held gives 1).
        int newState =
            world.data.researchData.getUnlocked(enablingResearch)
            ? (world.data.inventory.getCount(prototype.craftCostItemId) >= prototype.craftCost
                ? 2  // available
                : 1) // can't afford
            : 0;     // locked

        SetState(newState);
    }

    void SetState(int newState, bool force = false)
    {
        // lastState only records the value; the visibility and tween code below runs on every
        // call, so each Update kills and restarts the tween toward the current color.
        if (newState != lastState || force)
        {
            lastState = newState;
        }
        // Flip the visibility flags unconditionally, even when the state is unchanged.
        if (availableObject != null) availableObject.SetActive(newState == 2);
        if (cantAffordGameObject != null) cantAffordGameObject.SetActive(newState == 1);
        if (lockedObject != null) lockedObject.SetActive(newState == 0);

        // -1 and any other value match no case, which leaves the light unchanged.
        switch (newState)
        {
            case 0:
                TweenColorTo(lockedColor);
                break;
            case 1:
                TweenColorTo(cantAffordColor);
                break;
            case 2:
                TweenColorTo(availableColor);
                break;
        }
    }

    private void TweenColorTo(Color color)
    {
        if (GetComponentInChildren<Light>() == null)
            return;
        // Kill(false) stops the old tween without snapping it to its end color, so the new tween
        // starts from the light's current color.
        if (colorTween != null)
            colorTween.Kill(false);
        Light light = GetComponentInChildren<Light>();
        // SetLink ties the tween to the light's GameObject, so DOTween kills it when that object
        // is destroyed.
        colorTween = light.DOColor(color, 1.0f)
            .SetLink(light.gameObject);
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip) { return new List<VisualElement>(); }
        // Only requests tagged Normal get content; every other request gets an empty list.
        if ((requestedTags & TooltipRequestTags.Normal) == 0) { return new List<VisualElement>(); }
        TooltipElement toolTip = new TooltipElement();
        PropPrototypes.AddPropTooltipWithCostAndTech(toolTip, whatToPlace, enablingResearch, PropPrototypes.instance[whatToPlace].craftCost);
        return new List<VisualElement>() { toolTip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {

    }
}
