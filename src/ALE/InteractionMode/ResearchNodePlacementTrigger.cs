/*
 * Drives a research-node build point. Each frame, Update picks a state from research and inventory
 * data and shows it by swapping the indicator light's material. The primary action hands
 * researchId to ResearchNodePlacerInteraction and switches to that mode. It is enabled only when
 * the enabling research is unlocked and the node is not yet built. createTooltips builds the
 * tooltips, and updateTooltips refreshes the stored instances.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class ResearchNodePlacementTrigger : MonoBehaviour, IInteractable, TooltipProvider, IGetHighlighted
{
    public ResearchId researchId;
    public ResearchId enablingResearch;

    public Material unlockedMaterial;
    public Material lockedMaterial;
    public Material cantAffordMaterial;
    public Material placedMaterial;
    public Material readyMaterial;
    public MeshRenderer lightIndicator;
    /// <summary>
    /// Light state: 0 unlocked, 1 node built, 2 prerequisite missing, 3 can't afford, 4 ready.
    /// </summary>
    public int lastState = 0;

    private Tween colorTween;

    public BaseIndicator highlightedIndicator;

    public string primaryVerb = "Build Research Node";

    public bool doToolTip = true;
    private WorkshopTooltip _tooltip;
    private TechInfoTooltip _techTooltip;

    private void OnEnable()
    {
        // State -1 matches no case in SetState, so the material stays as it is until the next
        // Update picks a real state.
        SetState(-1, true);
        HighlightOff();
    }

    private bool IsResearchLocked()
    {
        // An unset enablingResearch means there is no prerequisite, so the node is never locked.
        if (enablingResearch == default) return false;
        return !PiperMain.p.game.world.data.researchData.getUnlocked(enablingResearch);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb ?? "";
        bool enabled = !IsResearchLocked() && !PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchId);
        actionEnabled = enabled;
        // When the node is both locked and already built, the locked message is shown.
        errorMessage = IsResearchLocked() ? "Requires research" : (PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchId) ? "Already built" : "");
    }

    public void Interact(InteractionMode interactionMode)
    {
        ResearchNodePlacerInteraction placer = FindObjectOfType<ResearchNodePlacerInteraction>();
        if (placer == null)
        {
            Debug.LogError("ResearchNodePlacementTrigger: no ResearchNodePlacerInteraction found in scene. Add the component and register it in InteractionModeSelector.allModes.");
            return;
        }

        placer.cameFromSuperTool = true;
        placer.researchIdToPlace = this.researchId;

        InteractionModeSelector selector = FindObjectOfType<InteractionModeSelector>();
        if (!selector.allModes.Contains(placer))
        {
            Debug.LogError($"ResearchNodePlacementTrigger: {placer.GetType().Name} is not in InteractionModeSelector.allModes. Add it to the list in the inspector.");
            return;
        }

        selector.SkipToMode(placer);
    }

    public bool IsInteractable(InteractionMode interactionMode) => !IsResearchLocked() && !PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchId);

    public void HighlightOn()
    {
        if (highlightedIndicator)
        {
            highlightedIndicator.SetState(true, false);
        }
    }

    public void HighlightOff()
    {
        if (highlightedIndicator)
        {
            highlightedIndicator.SetState(false, false);
        }
    }

    public GameObject GetGameObject() => gameObject;

    private void Update()
    {
        // A trigger without a research id deactivates its GameObject, which also stops further
        // Update calls.
        if (researchId == default)
        {
            gameObject.SetActive(false);
            return;
        }

        // Checks run in priority order, so unlocked research shows state 0 even if its node is
        // built or a prerequisite is missing.
        World world = PiperMain.p.game.world;
        if (world.data.researchData.getUnlocked(researchId))
        {
            SetState(0);
            return;
        }

        if (world.data.researchNodesBuilt.getNodeBuilt(researchId))
        {
            SetState(1);
            return;
        }

        if (IsResearchLocked())
        {
            SetState(2);
            return;
        }

        PropPrototype prototype = PropPrototypes.instance[PropPrototypeId.ResearchNode];
        // Compares the inventory of the research node's craft item with its cost; with a cost of
        // 10 and 7 in inventory, the light shows state 3.
        if (world.data.inventory.getCount(prototype.craftCostItemId) < prototype.craftCost)
        {
            SetState(3);
            return;
        }

        SetState(4);
    }

    private void SetState(int newState, bool force = false)
    {
        // The switch below runs on every call, so the material is reassigned even when the state
        // has not changed.
        if (newState != lastState || force)
        {
            lastState = newState;
        }

        switch (lastState)
        {
            case 0:
                this.lightIndicator.material = unlockedMaterial;
                break;
            case 1:
                this.lightIndicator.material = placedMaterial;
                break;
            case 2:
                this.lightIndicator.material = lockedMaterial;
                break;
            case 3:
                this.lightIndicator.material = cantAffordMaterial;
                break;
            case 4:
                this.lightIndicator.material = readyMaterial;
                break;
        }
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip) return new List<VisualElement>();
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return new List<VisualElement>();

        // Each input fluid in the research description becomes an input connection point in the
        // workshop tooltip; a research id with no description gives no inputs.
        var inputsFromAsh = new List<ConnectionPointPrototype>();
        if (Constants.researchDescriptions.TryGetValue(researchId, out var info))
        {
            foreach (var fluidId in info.inputFluids)
                inputsFromAsh.Add(new ConnectionPointPrototype { connectionType = ConnectionPointType.Input, staticItemType = fluidId });
        }

        _tooltip = WorkshopTooltip.Create(PropPrototypeId.ResearchNode, inputsFromAsh, false, 0);
        _techTooltip = TechInfoTooltip.Create(researchId);
        return new List<VisualElement> { _tooltip, _techTooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip) return;
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return;

        bool built = PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchId);
        // The null-conditional calls cover the case where createTooltips has not yet built the
        // tooltips.
        _tooltip?.Update(PropPrototypeId.ResearchNode, enablingResearch, built);
        _techTooltip?.Update();
    }
}
