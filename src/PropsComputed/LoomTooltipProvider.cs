using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// Under Normal, the Loom tooltip adds the active status and the fluid input/output rows on top of
/// the base prop tooltip.
/// </summary>
public class LoomTooltipProvider : PropTooltipProvider
{
	public LoomTooltipProvider(PropHandle propHandle)
		: base(propHandle)
	{
	}

    /// <summary>
    /// Describes what tooltips to show and the contents of those tooltips for a specific prop
    /// </summary>
    /// <param name="requestedTags">Informs us as to which subset of tooltips we should fetch</param>
    /// <returns>The view of the tooltips we wish to be shown</returns>
	public override System.Collections.Generic.List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
        System.Collections.Generic.List<VisualElement> tooltips = base.createTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return tooltips;
		}
		// Base only adds the "satisfied" status when Normal is absent. Adding it here under Normal
		// leaves exactly one.
		PropTooltipProvider.addActiveStatusTooltip(_propTooltip);
		PropTooltipProvider.addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
		return tooltips;
	}

    /// <summary>
    /// Updates the tooltips for a specific prop
    /// </summary>
    /// <param name="requestedTags">Informs us as to which subset of tooltips we should update</param>
	public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return;
		}
		PropTooltipProvider.updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
		// This reads node 0 without checking nodeCount, so the Loom prop must have at least one
		// node.
		Node* node = propHandle.p->getNode(0).p;
		_propTooltip.Q<StatusElement>("satisfied").status = (node->satisfied ? "Active" : "Inactive");
		_propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
	}
}
