/*
 * Builds and refreshes the tooltip for an unpacker platform prop. createTooltips adds labels named
 * buffer, cycle and countdown, two hidden idle warnings, a divider, an "Upgrades:" header and one
 * status element per prototype upgrade slot. updateTooltips fills these each refresh from the
 * prop's unpackerPlatform data and the world's current tick, finding the labels by name.
 * createTooltips must run with the Normal tag first so that those names and _upgradeElements
 * exist.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class UnpackerPlatformTooltipProvider : PropTooltipProvider
{
    List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();
    public UnpackerPlatformTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    protected override bool showVerbose => true;

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        List<VisualElement> tooltips = base.createTooltips(requestedTags);
        // Other request tags get only the base tooltips.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return tooltips;

        var bufferLabel = new Label { name = "buffer" };
        bufferLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(bufferLabel);

        var cycleLabel = new Label { name = "cycle" };
        cycleLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(cycleLabel);

        var countdownLabel = new Label { name = "countdown" };
        countdownLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(countdownLabel);

        var idleNoOutlet = new Label { name = "idle-no-outlet", text = "No free Outlets in range" };
        idleNoOutlet.AddToClassList("hudtext");
        idleNoOutlet.AddToClassList("tooltip-warning-pill");
        // Both idle warnings start hidden; updateTooltips shows each only while the platform is
        // idle and its flag is set.
        idleNoOutlet.style.display = DisplayStyle.None;
        _propTooltip.extraContent.Add(idleNoOutlet);

        var idleNoCrates = new Label { name = "idle-no-crates", text = "No usable Crates on the platform" };
        idleNoCrates.AddToClassList("hudtext");
        idleNoCrates.AddToClassList("tooltip-warning-pill");
        idleNoCrates.style.display = DisplayStyle.None;
        _propTooltip.extraContent.Add(idleNoCrates);

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(rule);

        var upgradesHeader = new Label { text = "Upgrades:" };
        upgradesHeader.AddToClassList("hudtext");
        upgradesHeader.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(upgradesHeader);

        // Cleared before refilling so that one element per upgrade slot remains after repeated
        // creation.
        _upgradeElements.Clear();
        foreach (UpgradeSlotPrototype slot in PropPrototypes.instance[PropPrototypeId.UnpackerPlatform].upgradeSlots)
        {
            var element = new UpgradeStatusElement
            {
                upgradeName = slot.upgradeName,
                upgradeDesc = slot.desc
            };
            element.SetItem(slot.itemType);
            element.SetActive(false);
            _upgradeElements.Add(element);
            _propTooltip.extraContent.Add(element);
        }

        return tooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return;

        World world = PiperMain.p.game.world;
        var extra = propHandle.p->data.unpackerPlatform;

        // The buffer is shown against RESOURCES_PER_CRATE, so it reads as progress toward one
        // crate's worth of resources.
        _propTooltip.Q<Label>("buffer").text = $"Buffer: {extra.resourcesStored} / {Constants.RESOURCES_PER_CRATE}";

        if (extra.cycleRunning)
        {
            // Tick counts are divided by 60, so 60 ticks count as one second; a lastCycleLength of
            // 300 shows as 5 seconds.
            double cycleSeconds = extra.lastCycleLength / 60.0;
            _propTooltip.Q<Label>("cycle").text = $"Cycle: {Utils.formatSecondsAsTime(cycleSeconds)}  Effort: {extra.lastEffort}";

            // Clamped to zero once the current tick has passed nextUnpackTick, because a direct
            // unsigned subtraction would wrap to a huge value; with next 1000 and current 1200 the
            // countdown shows zero.
            ulong ticksUntilNext = extra.nextUnpackTick > world.data.currentTick ? extra.nextUnpackTick - world.data.currentTick : 0;
            double secondsUntilNext = ticksUntilNext / 60.0;
            _propTooltip.Q<Label>("countdown").text = "Next: " + Utils.formatSecondsAsTime(secondsUntilNext);
        }
        else
        {
            _propTooltip.Q<Label>("cycle").text = "Idle";
            // The countdown text is emptied while idle so no stale time stays on screen.
            _propTooltip.Q<Label>("countdown").text = "";
        }

        // The warnings are tied to being idle, so a flag left set during a running cycle stays
        // hidden.
        bool idle = !extra.cycleRunning;
        _propTooltip.Q<Label>("idle-no-outlet").style.display = (idle && extra.idleNoOutlet) ? DisplayStyle.Flex : DisplayStyle.None;
        _propTooltip.Q<Label>("idle-no-crates").style.display = (idle && extra.idleNoCrates) ? DisplayStyle.Flex : DisplayStyle.None;

        Prop* prop = propHandle.p;
        var upgradeSlots = PropPrototypes.instance[PropPrototypeId.UnpackerPlatform].upgradeSlots;
        int i = 0;
        // i walks _upgradeElements in the same order createTooltips filled it from the same slot
        // list.
        foreach (UpgradeSlotPrototype slot in upgradeSlots)
        {
            _upgradeElements[i].SetActive(prop->getUpgraded(slot.group));
            i++;
        }
    }
}
