/*
 * Assembles a fixed showcase of three tooltip kinds for the Settings menu: a machine tooltip, a
 * recipe tooltip and a research tooltip, each built through a preview path with literal names,
 * item ids and fluid ids. Build stacks them in one host element. BuildMachine fills a prop tooltip
 * by hand, and the small helpers below create styled labels, rules, upgrade rows and fluid
 * connection rows with fixed status text and correctness flags.
 */
using UnityEngine.UIElements;

// Live tooltip showcase used by the Settings menu. Renders entirely with static
// preview data (no world reads).
public static class TooltipPreview {
    public static VisualElement Build() {
        VisualElement host = new VisualElement();
        host.AddToClassList("settings-preview");

        host.Add(BuildMachine());
        // The final argument maps an item id to a number: 3 for Slate and 1 for any other id.
        host.Add(RecipeInfoTooltip.CreatePreview(
            "Resonance Forge", InventoryItemPrototypeId.Slate, 1,
            new (InventoryItemPrototypeId, int)[] {
                (InventoryItemPrototypeId.Lattice, 3),
                (InventoryItemPrototypeId.Spark, 2)
            },
            8f,
            id => id == InventoryItemPrototypeId.Slate ? 3 : 1));
        host.Add(ResearchTooltip.CreatePreview(
            "Harmonic Tempering", "Lets Resonance Forges temper Slate. Needs a Substrate in the socket and a steady Flux supply.",
            InventoryItemPrototypeId.Substrate, FluidPrototypeId.Flux,
            new[] { "Resonance Forge" }, new[] { "Fabrication access" }));

        return host;
    }

    private static PropTooltip BuildMachine() {
        PropTooltip tooltip = PropTooltip.CreatePreview(
            "Resonance Forge", "Fabrication Unit",
            "Tempers Slate into Lattice using pressurised Aether. Only runs while every input is flowing.");

        // This must run before the Q lookup below. The query finds the element named "satisfied"
        // that this call adds, and Q returns null when nothing matches, so the status writes that
        // follow would throw.
        PropTooltipProvider.addActiveStatusTooltip(tooltip);
        StatusElement activeStatus = tooltip.Q<StatusElement>("satisfied");
        activeStatus.status = "Active";
        activeStatus.SetCorrectness(true);

        // Crafting and upgrade rows go into extraContent, while the input and output rows further
        // down are added straight onto the tooltip, so the two groups end up in different
        // containers.
        VisualElement content = tooltip.extraContent;

        content.Add(Rule());
        content.Add(SectionHeader("Currently crafting:"));
        content.Add(HudLabel("Lattice x2"));
        content.Add(HudLabel("Ready in " + Utils.formatSecondsAsTime(12.0)));

        content.Add(Rule());
        content.Add(SectionHeader("Upgrades:"));
        content.Add(Upgrade("Resonant Coil", "Doubles output per craft", InventoryItemPrototypeId.Substrate, true));
        content.Add(Upgrade("Pressure Valve", "Halves fluid usage", InventoryItemPrototypeId.Shard, false));

        tooltip.Add(SectionHeader("Inputs:"));
        // Each row pairs a fluid with a message and a correctness flag. The five inputs cover
        // connected, empty pipe, wrong fluid, unconnected and passthrough cases.
        tooltip.Add(Fluid("tooltip-input-item", "Input", FluidPrototypeId.Aether, "Connected", true));
        tooltip.Add(Fluid("tooltip-input-item", "Input", FluidPrototypeId.Spark, "Pipe Empty", false));
        tooltip.Add(Fluid("tooltip-input-item", "Input", FluidPrototypeId.Flux, "Wrong Fluid", false));
        tooltip.Add(Fluid("tooltip-input-item", "Input", FluidPrototypeId.Matter, "Not Connected", false));
        tooltip.Add(Fluid("tooltip-input-item", "Passthrough", FluidPrototypeId.Drift, "Connected", true));
        tooltip.Add(Rule());

        tooltip.Add(SectionHeader("Outputs:"));
        // The outputs show one correct and one incorrect state, so both output stylings appear in
        // the preview.
        tooltip.Add(Fluid("tooltip-output-item", "Output", FluidPrototypeId.Gel, "Active", true));
        tooltip.Add(Fluid("tooltip-output-item", "Output", FluidPrototypeId.Sludge, "Inactive", false));

        return tooltip;
    }

    private static VisualElement Rule() {
        VisualElement rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        return rule;
    }

    private static Label HudLabel(string text) {
        Label label = new Label { text = text };
        label.AddToClassList("hudtext");
        return label;
    }

    private static Label SectionHeader(string text) {
        // Builds on HudLabel so headers keep the base hudtext class and add header styling on top
        // of it.
        Label label = HudLabel(text);
        label.AddToClassList("tooltip-section-header");
        return label;
    }

    private static UpgradeStatusElement Upgrade(string name, string desc, InventoryItemPrototypeId item, bool active) {
        UpgradeStatusElement element = new UpgradeStatusElement { upgradeName = name, upgradeDesc = desc };
        element.SetItem(item);
        element.SetActive(active);
        return element;
    }

    /// <summary>
    /// cls picks input or output styling, direction and msg are the shown text, and correct sets
    /// the row's correctness state.
    /// </summary>
    private static ConnectionPointStatusElement Fluid(string cls, string direction, FluidPrototypeId fluid, string msg, bool correct) {
        ConnectionPointStatusElement element = new ConnectionPointStatusElement();
        element.AddToClassList(cls);
        element.direction = direction;
        element.SetFluid(fluid);
        element.msg = msg;
        element.SetCorrectness(correct);
        return element;
    }
}
