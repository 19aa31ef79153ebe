/*
 * Builds the tooltip for one upgrade slot on a prop: the heading, the parent prop's name, an
 * optional research requirement, the description, the item needed and an upgraded marker. Create
 * and CreatePreview share Build for the layout. Create then derives live state from the prop and
 * the world through UpdateState, while CreatePreview passes in the values it was given. Both paths
 * end in ApplyState, which sets the lock class, shows or hides the research notice and writes the
 * item status.
 */
using UnityEngine.UIElements;

public class UpgradeTooltip : TooltipElement {
    /// <summary>
    /// Both are removed before one is added, so the root holds exactly one of them.
    /// </summary>
    private static readonly string[] StateClasses = { "upgrade-locked", "upgrade-unlocked" };

    private ItemNeedElement      _itemNeedStatus;
    private ResearchRequiredElement _researchRequired;

    public static unsafe UpgradeTooltip Create(PropHandle propHandle, int upgradeIndex)
    {
        PropPrototype prototype = PropPrototypes.instance[(*propHandle.p).prototypeId];
        // upgradeIndex must be a valid slot index on the prototype. The same index has to be
        // passed to Update later.
        UpgradeSlotPrototype slot = prototype.upgradeSlots[upgradeIndex];

        UpgradeTooltip tooltip = Build(prototype.name, slot.upgradeName, slot.desc, slot.itemType, slot.itemQuantity, slot.researchId);
        tooltip.UpdateState(propHandle, upgradeIndex);
        return tooltip;
    }

    // Renders the same card from plain data plus a preview of the slot's state.
    public static UpgradeTooltip CreatePreview(string propName, string upgradeName, string description,
                                               InventoryItemPrototypeId itemType, int itemQuantity, ResearchId researchId,
                                               bool upgraded, bool researched, int haveCount)
    {
        UpgradeTooltip tooltip = Build(propName, upgradeName, description, itemType, itemQuantity, researchId);
        tooltip.ApplyState(upgraded, researched, haveCount, itemType, itemQuantity);
        return tooltip;
    }

    private static UpgradeTooltip Build(string propName, string upgradeName, string description,
                                        InventoryItemPrototypeId itemType, int itemQuantity, ResearchId researchId)
    {
        UpgradeTooltip tooltip = new UpgradeTooltip();
        tooltip.AddToClassList("upgrade-info");

        VisualElement headingRow = new VisualElement();
        headingRow.AddToClassList("upgrade-heading-row");

        Label heading = new Label { name = "heading" };
        // Falls back to "Upgrade" when the slot name is null or empty.
        heading.text = string.IsNullOrEmpty(upgradeName) ? "Upgrade" : upgradeName;
        heading.AddToClassList("hudtext-large");
        heading.AddToClassList("upgrade-main-name");
        headingRow.Add(heading);

        Label subtitle = new Label();
        // propName must be non-null, because ToUpper is called on it directly.
        subtitle.text = "UPGRADE FOR " + propName.ToUpper();
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        tooltip.Add(headingRow);

        // The research notice and the item row are created only when needed, so ApplyState
        // null-checks both.
        if (researchId != ResearchId.None)
        {
            tooltip._researchRequired = new ResearchRequiredElement();
            tooltip._researchRequired.SetResearch(researchId);
            tooltip.Add(tooltip._researchRequired);
        }

        if (!string.IsNullOrEmpty(description))
        {
            Label descLabel = new Label { name = "description" };
            descLabel.text = description;
            tooltip.Add(descLabel);
        }

        VisualElement ruleTop = new VisualElement();
        ruleTop.AddToClassList("tooltip-rule");
        tooltip.Add(ruleTop);

        VisualElement needsSection = new VisualElement();
        needsSection.AddToClassList("upgrade-needs-section");

        if (itemType != InventoryItemPrototypeId.None)
        {
            Label needHeader = new Label();
            needHeader.text = "Required";
            needHeader.AddToClassList("hudtext");
            needHeader.AddToClassList("tooltip-section-header");
            needsSection.Add(needHeader);

            tooltip._itemNeedStatus = new ItemNeedElement { name = "upgradeNeed" };
            tooltip._itemNeedStatus.SetItem(itemType, itemQuantity);
            tooltip._itemNeedStatus.SetStatus("Missing", false);
            needsSection.Add(tooltip._itemNeedStatus);
        }

        tooltip.Add(needsSection);

        // The UPGRADED label is always added. Only the root's state class changes between the
        // locked and upgraded states.
        Label upgradedLabel = new Label();
        upgradedLabel.text = "UPGRADED";
        upgradedLabel.AddToClassList("upgrade-unlocked-display");
        tooltip.Add(upgradedLabel);

        return tooltip;
    }

    public void Update(PropHandle propHandle, int upgradeIndex)
    {
        UpdateState(propHandle, upgradeIndex);
    }

    private unsafe void UpdateState(PropHandle propHandle, int upgradeIndex)
    {
        bool isUpgraded = (*propHandle.p).getUpgraded(upgradeIndex);
        UpgradeSlotPrototype slot = PropPrototypes.instance[(*propHandle.p).prototypeId].upgradeSlots[upgradeIndex];

        // A slot with no research id counts as researched. haveCount stays 0 when no item is
        // needed, and ApplyState skips the item row in that case anyway.
        bool researched = slot.researchId == ResearchId.None || PiperMain.p.game.world.data.researchData.getUnlocked(slot.researchId);
        int haveCount = slot.itemType != InventoryItemPrototypeId.None ? PiperMain.p.game.world.data.inventory.getCount(slot.itemType) : 0;

        ApplyState(isUpgraded, researched, haveCount, slot.itemType, slot.itemQuantity);
    }

    private void ApplyState(bool isUpgraded, bool researched, int haveCount, InventoryItemPrototypeId itemType, int itemQuantity)
    {
        foreach (string className in StateClasses) RemoveFromClassList(className);
        AddToClassList(isUpgraded ? "upgrade-unlocked" : "upgrade-locked");

        // The notice shows only while the slot is neither upgraded nor researched.
        _researchRequired?.SetVisible(!isUpgraded && !researched);

        if (_itemNeedStatus != null && itemType != InventoryItemPrototypeId.None)
        {
            // Example with itemQuantity 3: haveCount 2 gives "2/3" and not okay, and haveCount 5
            // gives "Have 5" and okay. An upgraded slot shows "Present" and okay whatever the
            // count.
            bool filled = haveCount >= itemQuantity;
            bool okay = isUpgraded || filled;
            string statusText = isUpgraded ? "Present" : (filled ? $"Have {haveCount}" : $"{haveCount}/{itemQuantity}");
            _itemNeedStatus.SetStatus(statusText, okay);
        }
    }
}
