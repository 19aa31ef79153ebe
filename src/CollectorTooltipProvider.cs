/*
 * Adds two named labels to the crafter tooltip. On update it fills them with the collector's
 * scrubber link state and, when a scrubber is linked, the speed multiplier.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class CollectorTooltipProvider : SlotCrafterTooltipProvider
{
	public CollectorTooltipProvider(PropHandle propHandle)
		: base(propHandle)
	{
	}

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		List<VisualElement> result = base.createTooltips(requestedTags);
		// A null tooltip or a non-Normal request returns the base list. updateTooltips repeats
		// these checks and looks the labels up by name, skipping any label it cannot find.
		if (_propTooltip == null || !requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return result;
		}
		Label statusLabel = new Label
		{
			name = "link-status"
		};
		statusLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(statusLabel);
		Label speedLabel = new Label
		{
			name = "link-speed"
		};
		speedLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(speedLabel);
		return result;
	}

	public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (_propTooltip != null && requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			World world = PiperMain.p.game.world;
			Prop* scrubber = PropLogic.findLinkedScrubber(world, propHandle.p);
			Label statusLabel = _propTooltip.extraContent.Q<Label>("link-status");
			if (statusLabel != null)
			{
				statusLabel.text = ((scrubber == null) ? "Not linked to a Scrubber" : (PropLogic.scrubberActive(world, scrubber) ? "Linked: Scrubber active" : "Linked: Scrubber inactive"));
			}
			Label speedLabel = _propTooltip.extraContent.Q<Label>("link-speed");
			if (speedLabel != null)
			{
				// The speed is shown to two decimals, so a modifier of 1.5 reads "Speed x1.50"; an
				// unlinked collector gets an empty line.
				speedLabel.text = ((scrubber == null) ? "" : $"Speed x{PropLogic.getCollectorSpeedMod(world, propHandle.p):0.00}");
			}
		}
	}
}
