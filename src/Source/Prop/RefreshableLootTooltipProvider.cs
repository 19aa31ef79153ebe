/*
 * Adds three lines to a refreshable loot prop's tooltip and keeps them current: a Full in
 * estimate, a Next item in countdown and a Ready for Collection notice. createTooltips builds the
 * labels under fixed names, and updateTooltips finds them again by those names, so creation must
 * come first. Each update counts the slots flagged collected to choose which lines are visible and
 * how long remains.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class RefreshableLootTooltipProvider : PropTooltipProvider
{
    public RefreshableLootTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    protected override bool showVerbose => true;

    public override unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var baseTooltips = base.createTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return baseTooltips;

        var time = new Label() { name = "time" };
        time.AddToClassList("hudtext");
        // With a single slot the full time equals the next-item time, so the Full in line is
        // hidden; updateTooltips keeps the same rule.
        if (propHandle.p->data.refreshable.maxAmount == 1)
            time.style.display = DisplayStyle.None;
        _propTooltip.extraContent.Add(time);

        var next = new Label() { name = "next" };
        next.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(next);

        var ready = new Label() { name = "ready", text = "Ready for Collection" };
        ready.AddToClassList("hudtext");
        ready.AddToClassList("correct");
        _propTooltip.extraContent.Add(ready);

        return baseTooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

       if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
       {
            return;
       }
        
        var prop = propHandle.p;
        var collectedCount = 0;
        for (var i = 0; i < prop->data.refreshable.maxAmount; i++)
        {
            if (prop->data.refreshable.getCollected(i))
                collectedCount++;
        }

        var full = collectedCount == prop->data.refreshable.maxAmount;

        var hide = new StyleEnum<DisplayStyle>(DisplayStyle.None);
        var show = new StyleEnum<DisplayStyle>(DisplayStyle.Flex);

        var timeLabel = _propTooltip.Q<Label>("time");
        var nextLabel = _propTooltip.Q<Label>("next");
        var readyLabel = _propTooltip.Q<Label>("ready");

        // Ready shows once at least one slot is flagged collected; when every slot is, both
        // countdowns hide and the method returns before computing any time.
        readyLabel.style.display = collectedCount > 0 ? show : hide;
        nextLabel.style.display = full ? hide : show;
        timeLabel.style.display = full || prop->data.refreshable.maxAmount == 1 ? hide : show;

        if (full) return;

        var non_collected_count = (prop->data.refreshable.maxAmount - collectedCount); 

        var nextItemTime = Constants.respawnTicksPerScrap * prop->data.refreshable.amountPerPull;
        var firstItemTime = nextItemTime;
        var fullTime = firstItemTime + (nextItemTime * (non_collected_count - 1));

        // ulong.MaxValue marks that no refresh is scheduled, so every remaining slot is estimated
        // at one interval of respawnTicksPerScrap times amountPerPull; otherwise the first item
        // uses the real ticks left until nextRefreshTick. With a 600-tick interval, two slots left
        // and a refresh due in 300 ticks, the full time is 300 + 600 = 900 ticks, shown as 15
        // seconds after the division by 60.
        if (prop->data.refreshable.nextRefreshTick < ulong.MaxValue)
        {
            firstItemTime = (int)(prop->data.refreshable.nextRefreshTick - PiperMain.p.game.world.data.currentTick);
            fullTime = firstItemTime + (nextItemTime * (non_collected_count - 1));
        }

        timeLabel.text = "Full in " + Utils.formatSecondsAsTime(fullTime / 60f); ;
        nextLabel.text = "Next item in " + Utils.formatSecondsAsTime(firstItemTime / 60f);;
    }
}
