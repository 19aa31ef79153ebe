/*
 * Adds four text lines to a prop's tooltip for an item-making prop: connected count, stored items,
 * time until the output is full and time until the next item. createTooltips appends the named
 * labels to the shared extra content. updateTooltips later finds them by those names and rewrites
 * their text from the prop's itemMaker data and the world's current tick. For that reason it must
 * follow createTooltips for the same Normal tags.
 */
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
		// Labels are added only for Normal requests; any other tag set gets the base list
		// unchanged.
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return list;
		}
		Label countLabel = new Label
		{
			name = "count"
		};
		countLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(countLabel);
		Label storedLabel = new Label
		{
			name = "stored"
		};
		storedLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(storedLabel);
		Label fullLabel = new Label
		{
			name = "full"
		};
		fullLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(fullLabel);
		Label nextLabel = new Label
		{
			name = "next"
		};
		nextLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(nextLabel);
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
		// The prop counts as producing only when there is free storage and at least one
		// connection; this flag decides whether the next-item line is shown.
		bool producing = p->data.itemMaker.storedCount < p->data.itemMaker.maxStored && connectionCount > 0;
		// With no connections this text stays as the final value, since nothing can be made.
		string fullText = "Time until full: Never";
		if (connectionCount > 0)
		{
			int itemsToFull = p->data.itemMaker.maxStored - p->data.itemMaker.storedCount;
			int ticksToNext = (int)(p->data.itemMaker.nextMakeTick - world.data.currentTick);
			// Time per item is 1800 integer-divided by the connection count, then scaled by 0.8
			// and truncated; for example, 4 connections give 1800/4 = 450, then 360 ticks.
			int makeTime = (int)(1800 / connectionCount * 0.8f);
			if (p->getUpgraded(0))
			{
				makeTime = (int)((float)makeTime * Constants.consolidatorSpeedUpgradeMod);
			}
			// The first missing item arrives after ticksToNext and each later one after another
			// makeTime; for example, max 10, stored 7, makeTime 360 and ticksToNext 100 give 360 *
			// 2 + 100 = 820 ticks.
			int ticksToFull = makeTime * (itemsToFull - 1) + ticksToNext;
			// The division by ticks per second is integer division, so partial seconds are dropped
			// before formatting.
			fullText = ((p->data.itemMaker.storedCount == p->data.itemMaker.maxStored) ? "Output Full" : ("Time until full: " + Utils.formatSecondsAsTime((ulong)ticksToFull / Constants.TICKS_PER_SECOND)));
		}
		_propTooltip.Q<Label>("full").text = fullText;
		Label nextLabel = _propTooltip.Q<Label>("next");
		// When not producing, the line is hidden through its display style rather than removed, so
		// later updates can show it again.
		nextLabel.style.display = (producing ? DisplayStyle.Flex : DisplayStyle.None);
		if (producing)
		{
			nextLabel.text = "Time until next: " + Utils.formatSecondsAsTime((p->data.itemMaker.nextMakeTick - world.data.currentTick) / Constants.TICKS_PER_SECOND);
		}
	}
}
