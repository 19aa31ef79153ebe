using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ConsolidatorTooltipProvider : PropTooltipProvider
{
	public ConsolidatorTooltipProvider(PropHandle propHandle)
		: base(propHandle)
	{
	}

	public unsafe override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		List<VisualElement> list = base.createTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return list;
		}
		Label label = new Label
		{
			name = "count"
		};
		label.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label);
		Label label2 = new Label
		{
			name = "stored"
		};
		label2.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label2);
		Label label3 = new Label
		{
			name = "full"
		};
		label3.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label3);
		Label label4 = new Label
		{
			name = "next"
		};
		label4.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label4);
		return list;
	}

	public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return;
		}
		World world = PiperMain.p.game.world;
		Prop* p = propHandle.p;
		int connectionCount = p->data.itemMaker.connectionCount;
		_propTooltip.Q<Label>("count").text = $"Connected: {connectionCount} / {p->nodeCount}";
		_propTooltip.Q<Label>("stored").text = $"Stored: {p->data.itemMaker.storedCount} / {p->data.itemMaker.maxStored}";
		bool flag = p->data.itemMaker.storedCount < p->data.itemMaker.maxStored && connectionCount > 0;
		string text = "Time until full: Never";
		if (connectionCount > 0)
		{
			int num = p->data.itemMaker.maxStored - p->data.itemMaker.storedCount;
			int num2 = (int)(p->data.itemMaker.nextMakeTick - world.data.currentTick);
			int num3 = (int)(1800 / connectionCount * 0.8f);
			if (p->getUpgraded(0))
			{
				num3 = (int)((float)num3 * 0.8f);
			}
			int num4 = num3 * (num - 1) + num2;
			text = ((p->data.itemMaker.storedCount == p->data.itemMaker.maxStored) ? "Output Full" : ("Time until full: " + Utils.formatSecondsAsTime((ulong)num4 / 60uL)));
		}
		_propTooltip.Q<Label>("full").text = text;
		Label label = _propTooltip.Q<Label>("next");
		label.style.display = (flag ? DisplayStyle.Flex : DisplayStyle.None);
		if (flag)
		{
			label.text = "Time until next: " + Utils.formatSecondsAsTime((p->data.itemMaker.nextMakeTick - world.data.currentTick) / 60uL);
		}
	}
}
