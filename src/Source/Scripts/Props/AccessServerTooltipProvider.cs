/*
 * Adds access-server details to a prop tooltip: the sector and its access level, decrypter effort
 * against the next level's bounds, a countdown to the next level-up, and one status row per
 * upgrade slot. createTooltips builds named labels and the upgrade elements. updateTooltips later
 * finds those labels by name and refreshes them, and it walks _upgradeElements in the same slot
 * order. Both methods add nothing beyond the base tooltip unless the Normal tag is requested.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class AccessServerTooltipProvider : PropTooltipProvider
{
    /// <summary>
    /// Cleared and refilled in prototype slot order by createTooltips, so rebuilding the tooltip
    /// does not pile up old rows. updateTooltips indexes it by that same order.
    /// </summary>
    private List<UpgradeStatusElement> _upgradeElements = new();

    public AccessServerTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        List<VisualElement> trackedElements = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return trackedElements;
        }

        var sectorLabel = new Label { name = "sector" };
        sectorLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(sectorLabel);

        var effortLabel = new Label { name = "effort" };
        effortLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(effortLabel);

        var countdownLabel = new Label { name = "countdown" };
        countdownLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(countdownLabel);

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(rule);

        var upgradesLabel = new Label { text = "Upgrades:" };
        upgradesLabel.AddToClassList("hudtext");
        upgradesLabel.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(upgradesLabel);

        _upgradeElements.Clear();
        var prototype = PropPrototypes.instance[PropPrototypeId.AccessServer];
        foreach (var slot in prototype.upgradeSlots)
        {
            var element = new UpgradeStatusElement();
            element.upgradeName = slot.upgradeName;
            element.upgradeDesc = slot.desc;
            element.SetItem(slot.itemType);
            // Starts inactive, and updateTooltips then sets the real state from the prop's upgrade
            // flags.
            element.SetActive(false);
            _upgradeElements.Add(element);
            _propTooltip.extraContent.Add(element);
        }

        return trackedElements;
    }

    public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return;
        }

        World world = PiperMain.p.game.world;
        Prop* prop = propHandle.p;
        SectorId sector = prop->data.accessServer.sector;
        int level = world.getSectorAccessLevel(sector);

        _propTooltip.Q<Label>("sector").text = string.Format("Sector: {0}  Level: {1} / 7", Constants.sectorNames[(int)sector], level);

        int effort = PropLogic.calculateDecrypterEffort(world, prop);
        string effortText = string.Format("{0}", effort);
        // Below level 7, the config for the next level sits at index level, so level 2 reads entry
        // 2. Effort below minEffort shows "effort/min", for example 3/5. Effort above the cap
        // shows "cap/effort", for example 10/14. Anything in range shows "effort/cap".
        if (level < 7)
        {
            AccessServerLevelConfig nextLevel = Constants.accessServerLevelConfigs[(int)sector][level];
            if (effort < nextLevel.minEffort)
            {
                effortText = string.Format("{0}/{1}", effort, nextLevel.minEffort);
            }
            else if (effort > nextLevel.effortCap)
            {
                effortText = string.Format("{0}/{1}", nextLevel.effortCap, effort);
            }
            else
            {
                effortText = string.Format("{0}/{1}", effort, nextLevel.effortCap);
            }
        }
        _propTooltip.Q<Label>("effort").text = "Effort: " + effortText;

        if (level >= 7)
        {
            _propTooltip.Q<Label>("countdown").text = "Max Level Reached";
        }
        else if (prop->data.accessServer.nextLevelUpTick == ulong.MaxValue || prop->data.accessServer.lastEffort == 0)
        {
            _propTooltip.Q<Label>("countdown").text = "Idle — No Effort";
        }
        else
        {
            // Floor at zero once the due tick has passed.
            double levelingSeconds = (prop->data.accessServer.nextLevelUpTick > world.data.currentTick ? prop->data.accessServer.nextLevelUpTick - world.data.currentTick : 0) / 60.0;
            _propTooltip.Q<Label>("countdown").text = "Next Level: " + Utils.formatSecondsAsTime(levelingSeconds);
        }

        int index = 0;
        var prototype = PropPrototypes.instance[PropPrototypeId.AccessServer];
        foreach (var slot in prototype.upgradeSlots)
        {
            // The upgrade flag is read by slot.group, while the element is matched by the slot's
            // position in the list.
            _upgradeElements[index].SetActive(prop->getUpgraded(slot.group));
            index++;
        }
    }
}
