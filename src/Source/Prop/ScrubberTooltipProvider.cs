/*
 * Adds an active-status line and the fluid need display to a scrubber's verbose tooltip, with
 * Active taken from the shared scrubber logic rather than from node flags.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScrubberTooltipProvider : PropTooltipProvider
{
    public ScrubberTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    protected override bool showVerbose => true;

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var baseTooltips = base.createTooltips(requestedTags);

        // The base may leave no prop tooltip; then only the base tooltips are returned and nothing
        // is added.
        if (_propTooltip == null)
            return baseTooltips;

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return baseTooltips;

        addActiveStatusTooltip(_propTooltip);
        addFluidOnlyNeedTooltip(propHandle, _propTooltip);

        return baseTooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (_propTooltip == null)
            return;

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return;
        }

        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

        var active = PropLogic.scrubberActive(PiperMain.p.game.world, propHandle.p);
        var satisfiedStatus = _propTooltip.Q<StatusElement>("satisfied");
        // A missing satisfied element is skipped rather than updated.
        if (satisfiedStatus != null)
        {
            satisfiedStatus.status = active ? "Active" : "Inactive";
            satisfiedStatus.SetCorrectness(active);
        }
    }
}
