/*
 * Builds the tooltip for a congealer prop: createTooltips adds an active-status row and a
 * fluid-need row to the base tooltip, and updateTooltips marks that row Active or Inactive from
 * the satisfied flag of the prop's first node.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class CongealerTooltipProvider : PropTooltipProvider
{
	public CongealerTooltipProvider(PropHandle propHandle)
		: base(propHandle)
	{
	}

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		List<VisualElement> list = base.createTooltips(requestedTags);
		// Only Normal requests get the extra rows; any other tag returns the base list unchanged.
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return list;
		}
		addActiveStatusTooltip(_propTooltip);
		addFluidOnlyNeedTooltip(propHandle, _propTooltip);
		return list;
	}

	public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
			bool satisfied = propHandle.p->getNode(0).p->satisfied;
			_propTooltip.Q<StatusElement>("satisfied").status = (satisfied ? "Active" : "Inactive");
			_propTooltip.Q<StatusElement>("satisfied").SetCorrectness(satisfied);
		}
	}
}
