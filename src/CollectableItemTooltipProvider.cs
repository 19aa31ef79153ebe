/*
 * Picks tooltip panels for a collectable. A PropRefund request gets a refund panel only if the
 * prop is refundable, a Normal request gets a collectable info panel, and any other request gets
 * an empty list. Updates do nothing.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class CollectableItemTooltipProvider : PropTooltipProvider
{
	public CollectableItemTooltipProvider(PropHandle propHandle)
		: base(propHandle)
	{
	}

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		// PropRefund is checked first, so a request carrying both flags never gets the Normal
		// panel.
		if (requestedTags.HasFlag(TooltipRequestTags.PropRefund))
		{
			if (isRefundable)
			{
				return new List<VisualElement>
				{
					PropRefundInfoTooltip.Create(propHandle)
				};
			}
			return new List<VisualElement>();
		}
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return new List<VisualElement>();
		}
		return new List<VisualElement>
		{
			PropRefundInfoTooltip.CreateForCollectable(propHandle)
		};
	}

	public override void updateTooltips(TooltipRequestTags requestedTags)
	{
	}
}
