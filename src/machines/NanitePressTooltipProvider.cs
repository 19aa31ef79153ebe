/*
 * Adds an active-status line and a fluid-need line to the base prop tooltip, but only when the
 * Normal tag is requested. updateTooltips refreshes those same two entries on every call.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class NanitePressTooltipProvider : PropTooltipProvider {
    public NanitePressTooltipProvider(PropHandle propHandle) : base(propHandle) {}

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        var tooltips = base.createTooltips(requestedTags);
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return tooltips;
        }
        // Both extras go into the shared _propTooltip, so this method hands back the base list
        // without changing it.
        PropTooltipProvider.addActiveStatusTooltip(_propTooltip);
        PropTooltipProvider.addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
        return tooltips;
    }

    public unsafe override void updateTooltips(TooltipRequestTags requestedTags) {
        base.updateTooltips(requestedTags);
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return;
        }
        PropTooltipProvider.updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        PropTooltipProvider.updateActiveStatusTooltip(propHandle, _propTooltip);
    }
}
