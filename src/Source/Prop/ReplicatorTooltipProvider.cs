/*
 * Extends the base prop tooltip for a replicator with an active-status line and the fluid need
 * display, both refreshed only when the Normal tag is requested.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ReplicatorTooltipProvider : PropTooltipProvider
{
    public ReplicatorTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var baseTooltips = base.createTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return baseTooltips;

        addActiveStatusTooltip(_propTooltip);
        addFluidOnlyNeedTooltip(propHandle, _propTooltip);
        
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

        var node = propHandle.p->getNode(0).p;
        // Active and Inactive follow the first node's satisfied flag, the same value the
        // replicator behaviour reports as connected; the status element is found by its name.
        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
