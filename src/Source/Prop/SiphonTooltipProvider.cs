/*
 * Gives a siphon a verbose tooltip whose only extra content is the fluid need display, added once
 * and refreshed on each Normal update. Both methods stop early when the base leaves no prop
 * tooltip or the Normal tag is absent.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class SiphonTooltipProvider : PropTooltipProvider
{
    public SiphonTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    protected override bool showVerbose => true;

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var baseTooltips = base.createTooltips(requestedTags);

        if (_propTooltip == null)
            return baseTooltips;

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return baseTooltips;

        addFluidOnlyNeedTooltip(propHandle, _propTooltip);

        return baseTooltips;
    }

    public override void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (_propTooltip == null)
            return;

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return;
        }

        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
    }
}
