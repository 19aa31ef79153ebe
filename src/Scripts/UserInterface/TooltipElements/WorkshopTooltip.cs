/*
 * Build lays out the element tree for one prop and records each cost row in _costs; Apply then
 * only restyles that tree, rebuilding only when the prop id changes. Update and ApplyState both
 * end in Apply; they differ only in where research state and item counts come from, the live world
 * or fixed values. Create is the only way in, because the constructor is private and Build reads
 * the options Create stores first.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

// The tooltip of something the player can build: the prop's name, what it costs against what the player has, the
// fluids it takes, and whether its research is done or (a research node) it is already built.
// Update reads that state from the world; ApplyState shows the given state (previews).
public class WorkshopTooltip : TooltipElement
{
    /// <summary>
    /// The prop the tree was last built for; Apply compares against it to decide on a rebuild.
    /// </summary>
    private PropPrototypeId _id;
    /// <summary>
    /// Null means the input fluids are read from the prototype's own nodes.
    /// </summary>
    private List<ConnectionPointPrototype> _inputs;
    private bool _verbose;
    private byte _upgradeMask;
    /// <summary>
    /// One entry per cost row, with its element for Apply to restyle; emptied on every Build.
    /// </summary>
    private readonly List<(InventoryItemPrototypeId item, int amount, ItemNeedElement element)> _costs = new();
    private ResearchRequiredElement _researchRequired;
    private Label _builtLabel;

    private WorkshopTooltip() { }

    // inputs replaces the prop's own input fluids (a research node takes its research's); verbose adds the description;
    // upgradeMask adds the cost of those upgrades (a copy)
    public static WorkshopTooltip Create(PropPrototypeId id, List<ConnectionPointPrototype> inputs = null, bool verbose = false, byte upgradeMask = 0)
    {
        // The options are set before Build because Build reads _inputs, _verbose and _upgradeMask.
        var tooltip = new WorkshopTooltip { _inputs = inputs, _verbose = verbose, _upgradeMask = upgradeMask };
        tooltip.AddToClassList("workshop-info");
        tooltip.Build(id);
        return tooltip;
    }

    private void Build(PropPrototypeId id)
    {
        // Removes the old children so a rebuild for another prop starts empty.
        Clear();
        _costs.Clear();
        _id = id;
        PropPrototype proto = PropPrototypes.instance[id];

        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");
        var heading = new Label { name = "heading", text = proto.name };
        heading.AddToClassList("hudtext-large");
        headingRow.Add(heading);
        // A null descriptiveType shows as an empty subtitle.
        var subtitle = new Label { text = (proto.descriptiveType ?? "").ToUpper() };
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);
        Add(headingRow);

        if (_verbose && !string.IsNullOrEmpty(proto.description))
        {
            var description = new Label { name = "description", text = proto.description };
            description.AddToClassList("hudtext");
            Add(description);
        }

        // Created hidden; Apply decides whether it shows.
        _researchRequired = new ResearchRequiredElement();
        _researchRequired.SetVisible(false);
        Add(_researchRequired);

        // Costs include the upgrades in _upgradeMask. An empty result drops the whole section,
        // rule and header included.
        Dictionary<InventoryItemPrototypeId, int> costs = PropLogic.copyCosts(id, _upgradeMask);
        if (costs.Count > 0)
        {
            AddRule();
            Add(SectionHeader("Cost:"));
            foreach (KeyValuePair<InventoryItemPrototypeId, int> cost in costs)
            {
                var need = new ItemNeedElement();
                need.SetItem(cost.Key, cost.Value);
                _costs.Add((cost.Key, cost.Value, need));
                Add(need);
            }
        }

        List<FluidPrototypeId> fluids = InputFluids(proto);
        if (fluids.Count > 0)
        {
            AddRule();
            Add(SectionHeader("Inputs:"));
            foreach (FluidPrototypeId fluid in fluids)
            {
                var fluidName = new FluidNameElement();
                fluidName.AddToClassList("tooltip-input-item");
                fluidName.SetFluid(fluid);
                Add(fluidName);
            }
        }

        _builtLabel = new Label { text = "ALREADY BUILT" };
        _builtLabel.AddToClassList("workshop-built-display");
        // Hidden until Apply is told the prop is already built.
        _builtLabel.style.display = DisplayStyle.None;
        Add(_builtLabel);
    }

    private List<FluidPrototypeId> InputFluids(PropPrototype proto)
    {
        var points = new List<ConnectionPointPrototype>();
        // When given, _inputs replaces every node's points; it is not added to them.
        if (_inputs != null)
            points.AddRange(_inputs);
        else
            foreach (NodePrototype node in proto.nodes)
                points.AddRange(node.connections);

        var fluids = new List<FluidPrototypeId>();
        // Only inputs with a fixed fluid are listed, so an input whose staticItemType is None is
        // skipped. Repeats stay: two Aether inputs list Aether twice.
        foreach (ConnectionPointPrototype point in points)
            if (point.connectionType == ConnectionPointType.Input && point.staticItemType != FluidPrototypeId.None)
                fluids.Add(point.staticItemType);
        return fluids;
    }

    private void AddRule()
    {
        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        Add(rule);
    }

    private static Label SectionHeader(string text)
    {
        var label = new Label { text = text };
        label.AddToClassList("hudtext");
        label.AddToClassList("tooltip-section-header");
        return label;
    }

    public void Update(PropPrototypeId id, ResearchId research, bool alreadyBuilt = false)
    {
        World world = PiperMain.p.game.world;
        // Item counts are read from the live inventory, one item at a time.
        Apply(id, research, world.data.researchData.getUnlocked(research), alreadyBuilt,
            item => world.data.inventory.getCount(item));
    }

    public void ApplyState(PropPrototypeId id, ResearchId research, bool researched, bool alreadyBuilt, int haveCount)
    {
        // Every cost row is compared against the same count. A haveCount of 5 against costs of 3
        // and 8 shows "Have 5" and "5/8".
        Apply(id, research, researched, alreadyBuilt, _ => haveCount);
    }

    private void Apply(PropPrototypeId id, ResearchId research, bool researched, bool alreadyBuilt,
        Func<InventoryItemPrototypeId, int> have)
    {
        // Rebuilds only when the prop changes; otherwise the existing elements are just restyled.
        if (id != _id) Build(id);

        // The classes are set both ways so a state that changes between calls leaves nothing
        // stale.
        EnableInClassList("workshop-locked", !researched);
        EnableInClassList("workshop-built", alreadyBuilt);
        _researchRequired.SetResearch(research);
        _researchRequired.SetVisible(!researched);
        _builtLabel.style.display = alreadyBuilt ? DisplayStyle.Flex : DisplayStyle.None;

        foreach (var (item, amount, element) in _costs)
        {
            int count = have(item);
            // Having 2 of 3 shows "2/3" marked incorrect; having 4 of 3 shows "Have 4" marked
            // correct.
            bool enough = count >= amount;
            element.SetStatus(enough ? $"Have {count}" : $"{count}/{amount}", enough);
        }
    }
}
