/*
 * Builds a research node's tooltip: active status, fluid need, whether the required upgrade item
 * is present, the research id and its description. createTooltips adds the elements with Missing
 * and Inactive defaults, and updateTooltips corrects them on each refresh from the prop's first
 * upgrade slot and the research unlock state.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ResearchNodeTooltipProvider : PropTooltipProvider
{
    public ResearchNodeTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    public override unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var baseTooltips = base.createTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return baseTooltips;

        addActiveStatusTooltip(_propTooltip);
        addFluidOnlyNeedTooltip(propHandle, _propTooltip);

        var prop = propHandle.p;

        // item requirement
        var item = PropPrototypes.instance[prop->prototypeId].upgradeSlots[0].itemType;
        
        // The required item comes from the prototype's first upgrade slot, so the prototype must
        // define at least one; the entry starts as Missing until updateTooltips checks it.
        var itemTooltip = new StatusElement() { name = "itemNeed"};
        itemTooltip.AddToClassList("tooltip_list_item");
        itemTooltip.title = $"Item {item}";
        itemTooltip.status = "Missing";
        itemTooltip.SetCorrectness(false);
        _propTooltip.extraContent.Add(itemTooltip);
        
        var name = new Label { text = propHandle.p->data.researchNode.researchId.ToString() };
        name.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(name);
        
        // Research ids without an entry in researchDescriptions still get a line, with empty text.
        var description = Constants.researchDescriptions.TryGetValue(propHandle.p->data.researchNode.researchId, out var researchInfo) ? researchInfo.description : "";
        var desc = new Label { text = description };
        desc.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(desc);

        return baseTooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        
       if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
       {
            return;
       }
       
        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        
        var prop = propHandle.p;
        
        var active = PiperMain.p.game.world.data.researchData.getUnlocked(prop->data.researchNode.researchId);
        var itemUpgraded = prop->getUpgraded(0);
        
        _propTooltip.Q<StatusElement>("itemNeed").SetCorrectness(itemUpgraded);
        _propTooltip.Q<StatusElement>("itemNeed").status = itemUpgraded ? "Present" : "Missing";

        // Active here means the research is unlocked, not that the node's inputs are satisfied.
        _propTooltip.Q<StatusElement>("satisfied").status = active ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(active);
    }
}
