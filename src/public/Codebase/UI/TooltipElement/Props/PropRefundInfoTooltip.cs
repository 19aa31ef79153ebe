/*
 * Builds tooltips listing the items tied to a prop: what it refunds, what a collectable gives,
 * what a part requires and gives, and, for slot crafters, the refund plus the items held in its
 * slots. Each public factory gathers a list of (item, amount) pairs and passes it to Build. Build
 * lays out a heading with an upper-cased subtitle, an optional needed-item row checked against the
 * world inventory, and the item list under a section header. Contents and the needed row's status
 * are read once at build time, and nothing here updates them afterward.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class PropRefundInfoTooltip : TooltipElement
{
    /// <summary>
    /// The private constructor means instances come only from the static factories, all of which go
    /// through Build.
    /// </summary>
    private PropRefundInfoTooltip() { }

    public static unsafe PropRefundInfoTooltip Create(PropHandle propHandle)
    {
        PropPrototype proto = PropPrototypes.instance[propHandle.p->prototypeId];
        return Build(proto.name, proto.descriptiveType, GetPropRefundItems(propHandle));
    }

    public static unsafe PropRefundInfoTooltip CreateForCollectable(PropHandle propHandle)
    {
        PropPrototype proto = PropPrototypes.instance[propHandle.p->prototypeId];
        return Build(proto.name, proto.descriptiveType, GetCollectableItems(propHandle));
    }

    public static PropRefundInfoTooltip CreateForPart(string partName, CollectablePartData data)
    {
        var items = new List<(InventoryItemPrototypeId itemType, int amount)>();
        // A part with no obtained item yields an empty list, so Build leaves out the item section
        // entirely.
        if (data.obtainedItem != InventoryItemPrototypeId.None)
            items.Add((data.obtainedItem, data.obtainedAmount));

        return Build(partName, "PART", items,
            neededItem: data.neededItem,
            neededHeader: "Requires:", itemsHeader: "Gives:");
    }

    public static unsafe PropRefundInfoTooltip CreateForSlotCrafter(PropHandle propHandle)
    {
        PropPrototype proto = PropPrototypes.instance[propHandle.p->prototypeId];
        var items = GetPropRefundItems(propHandle);
        // Refund items come first and slot contents are appended after them. The refund list is
        // newly made by GetPropRefundItems, so appending to it touches nothing else.
        items.AddRange(GetSlotCrafterItems(propHandle));
        return Build(proto.name, proto.descriptiveType, items);
    }

    public static PropRefundInfoTooltip CreatePreview(string name, string subtitle,
        List<(InventoryItemPrototypeId itemType, int amount)> items,
        InventoryItemPrototypeId neededItem = InventoryItemPrototypeId.None,
        string neededHeader = null, string itemsHeader = null)
    {
        // Passes straight through to Build for callers that supply their own items and headers
        // without a live prop.
        return Build(name, subtitle, items, neededItem, neededHeader, itemsHeader);
    }

    private static PropRefundInfoTooltip Build(string name, string subtitle,
        List<(InventoryItemPrototypeId itemType, int amount)> items,
        InventoryItemPrototypeId neededItem = InventoryItemPrototypeId.None,
        string neededHeader = null, string itemsHeader = null)
    {
        var tooltip = new PropRefundInfoTooltip();
        tooltip.AddToClassList("refund-info");

        var heading = new VisualElement();
        heading.AddToClassList("tooltip-heading-row");
        var headingLabel = new Label { name = "heading", text = name };
        headingLabel.AddToClassList("hudtext-large");
        heading.Add(headingLabel);
        // The subtitle must be non-null, because ToUpper is called on it directly.
        var subtitleLabel = new Label { text = subtitle.ToUpper() };
        subtitleLabel.AddToClassList("tooltip-subtitle");
        heading.Add(subtitleLabel);
        tooltip.Add(heading);

        if (neededItem != InventoryItemPrototypeId.None)
        {
            if (neededHeader != null)
                tooltip.Add(SectionHeader(neededHeader));
            // Any count above zero counts as having the item, which matches the quantity of 1
            // shown on the row. The count is read only here, at build time.
            bool has = PiperMain.p.game.world.data.inventory.getCount(neededItem) > 0;
            var neededRow = new ItemNeedElement();
            neededRow.SetItem(neededItem, 1);
            neededRow.SetStatus(has ? "OK" : "MISSING", has);
            tooltip.Add(neededRow);
        }

        // An empty list leaves out both the header and the list. When itemsHeader is null, the
        // header defaults to "Gives:".
        if (items.Count > 0)
        {
            tooltip.Add(SectionHeader(itemsHeader ?? "Gives:"));
            var list = new ItemListElement();
            list.SetItems(items);
            tooltip.Add(list);
        }

        return tooltip;
    }

    // Tooltip-scoped heading label (narrow headings wrap in the tooltip).
    private static Label SectionHeader(string text)
    {
        var label = new Label { text = text };
        label.AddToClassList("hudtext");
        label.AddToClassList("tooltip-section-header");
        return label;
    }

    private static unsafe List<(InventoryItemPrototypeId itemType, int amount)> GetPropRefundItems(PropHandle propHandle)
    {
        PropPrototype proto = PropPrototypes.instance[propHandle.p->prototypeId];
        var items = new List<(InventoryItemPrototypeId itemType, int amount)>();

        // The base cost is listed only when it is positive, so a zero-cost prop lists no base
        // refund.
        if (proto.craftCost > 0)
        {
            items.Add((proto.craftCostItemId, proto.craftCost));
        }

        // Each upgrade slot that has an item type adds its quantity, but only if that slot's group
        // is marked upgraded on this prop instance.
        foreach (var slot in proto.upgradeSlots)
        {
            if (slot.itemType == InventoryItemPrototypeId.None)
                continue;

            if (propHandle.p->getUpgraded(slot.group))
            {
                items.Add((slot.itemType, slot.itemQuantity));
            }
        }

        return items;
    }

    private static unsafe List<(InventoryItemPrototypeId itemType, int amount)> GetCollectableItems(PropHandle propHandle)
    {
        var items = new List<(InventoryItemPrototypeId itemType, int amount)>();
        InventoryItemPrototypeId givenItem = propHandle.p->data.collectable.givenItem;
        // A collectable whose given item is none contributes nothing, which leaves the tooltip
        // with just its heading.
        if (givenItem != InventoryItemPrototypeId.None)
        {
            items.Add((givenItem, propHandle.p->data.collectable.amount));
        }
        return items;
    }

    private static unsafe List<(InventoryItemPrototypeId itemType, int amount)> GetSlotCrafterItems(PropHandle propHandle)
    {
        var items = new List<(InventoryItemPrototypeId itemType, int amount)>();

        SlotCrafterRecipe recipe = SlotCrafterBehavior.GetCurrentRecipe(propHandle);
        // With no current recipe, no slot contents are listed.
        if (recipe == null)
            return items;

        int occupiedInputs = 0;
        int occupiedOutputs = 0;

        // Input and output occupancy are counted separately across all slotCount slots, so one
        // index can add to both counts.
        for (int i = 0; i < propHandle.p->data.slotCrafter.slotCount; i++)
        {
            if (propHandle.p->data.slotCrafter.getInput(i))
                occupiedInputs++;
            if (propHandle.p->data.slotCrafter.getOutput(i))
                occupiedOutputs++;
        }

        if (occupiedInputs > 0 && recipe.HasInput)
        {
            foreach (var (inputId, amountPerInput) in recipe.inputs)
            {
                // Each occupied input slot holds one batch of every recipe input. For example, 2
                // occupied inputs and an input amount of 5 list 10 of that item.
                int totalAmount = occupiedInputs * amountPerInput;
                items.Add((inputId, totalAmount));
            }
        }

        if (occupiedOutputs > 0 && recipe.outputId != InventoryItemPrototypeId.None)
        {
            // For example, 3 occupied outputs with outputAmount 2 list 6 of the output item.
            int totalAmount = occupiedOutputs * recipe.outputAmount;
            items.Add((recipe.outputId, totalAmount));
        }

        return items;
    }
}
