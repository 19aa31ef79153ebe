/*
 * Runs the placement mode for research nodes on top of ObjectPlacerBase. Activating the mode fixes
 * the placed prototype to a research node. A placement is refused once a node for the selected
 * research (researchIdToPlace) already exists in the world. An accepted placement is queued as an
 * input action that carries the position, the hologram's current rotation and the research id. The
 * tooltips pair a workshop tooltip, which lists the research's input fluids as input connection
 * points, with a tech info tooltip, and both are refreshed on each tooltip update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ResearchNodePlacerInteraction : ObjectPlacerBase
{
    public ResearchId researchIdToPlace;

    private TechInfoTooltip _techInfoTooltip;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "research-node-placer-mode";
    }

    public override string GetEnglishName()
    {
        return "Research Node Placer mode";
    }

    public override void ActivateMode()
    {
        // Set before the base activation runs, so the prototype is already in place when the base
        // code executes.
        currentlyPlacing = PropPrototypeId.ResearchNode;
        base.ActivateMode();
    }

    protected override bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
    {
        World world = PiperMain.p.game.world;
        if (world.data.researchNodesBuilt.getNodeBuilt(researchIdToPlace))
        {
            // Falls back to the enum name when the research has no description entry, so the
            // refusal message always names something.
            string techName = Constants.researchDescriptions.TryGetValue(researchIdToPlace, out ResearchInfo tech)
                ? tech.name
                : researchIdToPlace.ToString();
            reason = $"A node for {techName} is already built";
            return false;
        }
        // An empty reason goes with an allowed placement.
        reason = "";
        return true;
    }

    protected override void DispatchPlacement(Utils.PlacementInfo placement)
    {
        PiperMain.p.game.inputActionManager.add(new PlaceResearchNodeData
        {
            propPrototypeId = currentlyPlacing,
            position = placement.position,
            eulerRotation = hologramInstance.transform.eulerAngles,
            researchId = researchIdToPlace,
        });
    }

    protected override List<VisualElement> BuildOverrideTooltips()
    {
        // A research without a description entry gets a workshop tooltip with no connection
        // points.
        List<ConnectionPointPrototype> workshopTooltips = new List<ConnectionPointPrototype>();
        if (Constants.researchDescriptions.TryGetValue(researchIdToPlace, out ResearchInfo tech))
        {
            foreach (FluidPrototypeId input in tech.inputFluids)
            {
                workshopTooltips.Add(new ConnectionPointPrototype { connectionType = ConnectionPointType.Input, staticItemType = input });
            }
        }

        _workshopTooltip = WorkshopTooltip.Create(currentlyPlacing, workshopTooltips, false, 0);
        _techInfoTooltip = TechInfoTooltip.Create(researchIdToPlace);

        return new List<VisualElement> { _workshopTooltip, _techInfoTooltip };
    }

    protected override void UpdateOverrideTooltips()
    {
        bool isNodeBuilt = PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchIdToPlace);
        // Whether a node for this research is built is passed along with the research that unlocks
        // the prototype.
        _workshopTooltip?.Update(currentlyPlacing, Constants.GetResearchThatUnlocks(currentlyPlacing), isNodeBuilt);
        _techInfoTooltip?.Update();
    }
}
