/*
 * Builds and refreshes the tooltip for an unpacker outlet prop. createTooltips adds a hidden
 * disconnection warning, a stored-count label, a divider, an "Upgrades:" header and one status
 * element per upgrade slot of the outlet prototype. updateTooltips then fills these from the live
 * prop, finding the labels by name with Q and the status elements through _upgradeElements.
 * createTooltips must therefore run with the Normal tag before updateTooltips does.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class UnpackerOutletTooltipProvider : PropTooltipProvider
{
    /// <summary>
    /// Holds one element per prototype upgrade slot, in slot order, so updateTooltips can index it
    /// in step with upgradeSlots; it is cleared on each createTooltips so repeated creation does
    /// not leave stale entries.
    /// </summary>
    List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();
    public UnpackerOutletTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    protected override bool showVerbose => true;

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        List<VisualElement> tooltips = base.createTooltips(requestedTags);
        // Only the Normal tag gets the extra content; any other request returns the base result
        // unchanged.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return tooltips;

        addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);

        var warning = new Label { name = "node-disconnected", text = "Not accepting new items because it is disconnected" };
        warning.AddToClassList("hudtext");
        warning.AddToClassList("tooltip-warning-pill");
        // Starts hidden; updateTooltips shows it only when the first node reports unsatisfied.
        warning.style.display = DisplayStyle.None;
        _propTooltip.Add(warning);

        var stored = new Label { name = "stored" };
        stored.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(stored);

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(rule);

        var upgradesHeader = new Label { text = "Upgrades:" };
        upgradesHeader.AddToClassList("hudtext");
        upgradesHeader.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(upgradesHeader);

        _upgradeElements.Clear();
        foreach (UpgradeSlotPrototype slot in PropPrototypes.instance[PropPrototypeId.UnpackerOutlet].upgradeSlots)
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

        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

        Prop* prop = propHandle.p;
        // A prop with no nodes counts as satisfied, so the warning stays hidden; otherwise only
        // node 0 decides it.
        bool networkSatisfied = prop->nodeCount == 0 || prop->getNode(0).p->satisfied;
        _propTooltip.Q<Label>("node-disconnected").style.display = networkSatisfied ? DisplayStyle.None : DisplayStyle.Flex;

        var extra = prop->data.unpackerOutlet;
        // Shows the outlet's current and maximum stored counts as "Stored: current / max".
        _propTooltip.Q<Label>("stored").text = $"Stored: {extra.currentStored} / {extra.maxStored}";

        var upgradeSlots = PropPrototypes.instance[PropPrototypeId.UnpackerOutlet].upgradeSlots;
        int i = 0;
        foreach (UpgradeSlotPrototype slot in upgradeSlots)
        {
            // i follows the order in which createTooltips added the elements, so slot 2's group
            // being upgraded lights element 2.
            _upgradeElements[i].SetActive(prop->getUpgraded(slot.group));
            i++;
        }
    }
}
