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
		if (_propTooltip == null || !requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return result;
		}
		Label label = new Label
		{
			name = "link-status"
		};
		label.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label);
		Label label2 = new Label
		{
			name = "link-speed"
		};
		label2.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label2);
		return result;
	}

	public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (_propTooltip != null && requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			World world = PiperMain.p.game.world;
			Prop* ptr = PropLogic.findLinkedScrubber(world, propHandle.p);
			Label label = _propTooltip.extraContent.Q<Label>("link-status");
			if (label != null)
			{
				label.text = ((ptr == null) ? "Not linked to a Scrubber" : (PropLogic.scrubberActive(world, ptr) ? "Linked: Scrubber active" : "Linked: Scrubber inactive"));
			}
			Label label2 = _propTooltip.extraContent.Q<Label>("link-speed");
			if (label2 != null)
			{
				label2.text = ((ptr == null) ? "" : $"Speed x{PropLogic.getCollectorSpeedMod(world, propHandle.p):0.00}");
			}
		}
	}
}
