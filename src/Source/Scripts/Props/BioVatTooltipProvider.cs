/*
 * Adds an active-status row and a fluid-need row to a bio vat's tooltip. On update it refreshes
 * the fluid need and marks the "satisfied" status element Active or Inactive from the first node's
 * satisfied flag, setting its correctness to match.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class BioVatTooltipProvider : PropTooltipProvider
{
    public BioVatTooltipProvider(PropHandle propHandle) : base(propHandle)
    { }

    public unsafe override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        List<VisualElement> trackedElements = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return trackedElements;
        }

        addActiveStatusTooltip(_propTooltip);
        addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
        return trackedElements;
    }

    public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return;
        }

        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

        Node* node = propHandle.p->getNode(0).p;
        // Looked up by name, so this expects an element named "satisfied" to be in the tooltip
        // already when the Normal tag is requested.
        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
