/*
 * Builds a tooltip for a slot-crafter recipe: a heading, the produced item, ingredient rows with
 * have/required status, and the craft time. Create takes its values from a recipe and a prop,
 * while CreatePreview takes them directly along with a function that gives counts. Build adds the
 * rows in a fixed order. Ingredient rows are either fixed from that function or recorded in
 * _itemNeeds and re-read from the world inventory on each call to the public UpdateHaveStatus.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

public class RecipeInfoTooltip : TooltipElement
{
    // Item-need rows whose status is "X/required", refreshed live while the
    // tooltip is shown (have counts change when pipes deliver/take).
    private readonly List<(InventoryItemPrototypeId id, int amount, ItemNeedElement element)> _itemNeeds = new();

    public static unsafe RecipeInfoTooltip Create(SlotCrafterRecipe recipe, PropHandle propHandle)
    {
        // A recipe without inputs passes null so the ingredient section is skipped. craftTime is
        // divided by 60 for the seconds stat, e.g. 180 becomes 3.
        return Build(PropPrototypes.instance[propHandle.p->prototypeId].name,
                     recipe.outputId, recipe.outputAmount,
                     recipe.HasInput ? recipe.inputs : null,
                     recipe.craftTime / 60f);
    }

    public static RecipeInfoTooltip CreatePreview(string machineName,
        InventoryItemPrototypeId outputId, int outputAmount,
        (InventoryItemPrototypeId, int)[] inputs, float craftSeconds,
        Func<InventoryItemPrototypeId, int> have)
    {
        // If have is null, the ingredient rows become live, as they do with Create.
        return Build(machineName, outputId, outputAmount, inputs, craftSeconds, have);
    }

    private static RecipeInfoTooltip Build(string machineName,
        InventoryItemPrototypeId outputId, int outputAmount,
        (InventoryItemPrototypeId, int)[] inputs, float craftSeconds,
        Func<InventoryItemPrototypeId, int> haveOverride = null)
    {
        var tooltip = new RecipeInfoTooltip();
        tooltip.AddToClassList("crafter-recipe-panel");

        var headingRow = new VisualElement();
        headingRow.AddToClassList("crafter-recipe-heading-row");

        var title = new Label { name = "heading", text = "Recipe" };
        title.AddToClassList("hudtext-large");
        headingRow.Add(title);

        var machine = new Label { text = machineName.ToUpper() };
        machine.AddToClassList("tooltip-subtitle");
        headingRow.Add(machine);

        tooltip.Add(headingRow);

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        tooltip.Add(rule);

        // Output row: "N ItemName"
        tooltip.Add(SectionHeader("Produces:"));
        tooltip.AddItemRow(outputId, outputAmount);

        // Input rows: "N ItemName (have/required)"
        if (inputs != null && inputs.Length > 0)
        {
            tooltip.Add(SectionHeader("Ingredients:"));
            foreach (var (itemType, amount) in inputs)
                tooltip.AddItemNeedRow(itemType, amount, haveOverride);
        }

        // Stats
        tooltip.AddStatRow("Craft time:", $"{craftSeconds:F0}s");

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

    private void AddStatRow(string label, string value)
    {
        var row = new VisualElement();
        row.AddToClassList("crafter-recipe-stat");

        var labelElement = new Label { name = "stat-label", text = label };
        row.Add(labelElement);

        var valueElement = new Label { name = "stat-value", text = value };
        row.Add(valueElement);

        Add(row);
    }

    // ItemNameElement renders its own "amount" + icon + name row (used for the
    // produced item); power indicator is disabled since outputs aren't color-keyed.
    private void AddItemRow(InventoryItemPrototypeId itemId, int amount)
    {
        var element = new ItemNameElement();
        element.AddToClassList("crafter-recipe-stat");
        element.AddToClassList("crafter-recipe-stat-value");
        element.SetItem(itemId, amount, showPower: false);
        Add(element);
    }

    private void AddItemNeedRow(InventoryItemPrototypeId itemId, int amount,
        Func<InventoryItemPrototypeId, int> haveOverride)
    {
        var element = new ItemNeedElement();
        element.AddToClassList("crafter-recipe-stat");
        element.AddToClassList("crafter-recipe-stat-value");
        element.SetItem(itemId, amount);
        Add(element);

        // Previews show fixed counts.
        if (haveOverride != null)
        {
            // For example, have 2 against amount 5 shows "2/5" in the unmet state. These rows are
            // not kept in _itemNeeds, so they never refresh.
            int have = haveOverride(itemId);
            element.SetStatus($"{have}/{amount}", have >= amount);
            return;
        }

        // Otherwise it's live: refreshed by UpdateHaveStatus while showing.
        _itemNeeds.Add((itemId, amount, element));
        // The row is recorded for later refreshes and also set now, so it is correct before the
        // first refresh.
        UpdateHaveStatus(element, itemId, amount);
    }

    /// <summary>
    /// Callers invoke this while the tooltip is shown. Rows built from a have function were never
    /// recorded, so a preview tooltip makes this a no-op.
    /// </summary>
    public void UpdateHaveStatus()
    {
        foreach (var (itemId, amount, element) in _itemNeeds)
            UpdateHaveStatus(element, itemId, amount);
    }

    private static void UpdateHaveStatus(ItemNeedElement element, InventoryItemPrototypeId itemId, int amount)
    {
        // The row counts as met once the inventory count reaches the required amount, e.g. 5/5.
        int have = PiperMain.p.game.world.data.inventory.getCount(itemId);
        element.SetStatus($"{have}/{amount}", have >= amount);
    }
}
