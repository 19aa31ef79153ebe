/*
 * Builds and refreshes the unpacker booster's tooltip: an active status, a boost-fluid input row,
 * an effort line, and a separate table of every boost fluid with its effort value. updateTooltips
 * finds the first input point on node 0, reports whether its pipe carries a fluid listed in
 * unpackerBoosterNodeValues, and computes the effort after any doublings. It also highlights the
 * pipe's fluid in the table, whose rows match unpackerBoosterNodeFluidTypes by position.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class UnpackerBoosterTooltipProvider : PropTooltipProvider
{
    public UnpackerBoosterTooltipProvider(PropHandle propHandle) : base(propHandle) { }

    protected override bool showVerbose => true;
    /// <summary>
    /// Created in createTooltips and updated in place; updateTooltips touches it only when an input
    /// point is found.
    /// </summary>
    private TooltipElement _fluidListTooltip;

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var tooltips = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return tooltips;

        addActiveStatusTooltip(_propTooltip);

        var inputsLabel = new Label { text = "Input:" };
        inputsLabel.AddToClassList("hudtext");
        inputsLabel.AddToClassList("tooltip-section-header");
        _propTooltip.Add(inputsLabel);

        // A placeholder row that reads "Not Connected" until the first update fills it from the
        // real connection point.
        var input = new ConnectionPointStatusElement();
        input.AddToClassList("tooltip-input-item");
        input.AddToClassList("tooltip-omni-input-item");
        input.direction = "Input";
        input.fluid = "Boost Fluid";
        input.msg = "Not Connected";
        input.SetCorrectness(false);
        _propTooltip.Add(input);
        
        var effort = new Label { name = "effort" };
        effort.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(effort);
        
        _fluidListTooltip = BuildFluidListTooltip();
        tooltips.Add(_fluidListTooltip);

        return tooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return;

        var prop = propHandle.p;
        var node = prop->getNode(0).p;
        var powered = node->satisfied;
        
        _propTooltip.Q<StatusElement>("satisfied").status = powered ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(powered);
        
        ConnectionPoint* inputPoint = null;
        // Takes the first Input point of node 0; if there is none, the row keeps its placeholder
        // and the effort stays 0.
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var point = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (point->connectionType == ConnectionPointType.Input)
            {
                inputPoint = point;
                break;
            }
        }
        
        var boostAmount = 0;
        var input = _propTooltip.Q<ConnectionPointStatusElement>(className: "tooltip-omni-input-item");
        var world = PiperMain.p.game.world;
        if (inputPoint != null)
        {
            var hasConnectedPoint = inputPoint->connectedTo != null;
            
            var pipeFluidType = hasConnectedPoint ? world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None;
            // A static item type on the point takes priority for the displayed fluid; otherwise
            // the pipe's current fluid is used.
            var fluidType = inputPoint->staticItemType != FluidPrototypeId.None ? inputPoint->staticItemType : pipeFluidType;
            if (fluidType != FluidPrototypeId.None)
                input.SetFluid(fluidType);
            else
                input.fluid = "Boost Fluid";

            // The checks run in order: not connected, empty pipe, then a fluid missing from the
            // boost table. Only a listed pipe fluid is marked Connected.
            if (!hasConnectedPoint)
            {
                input.msg = "Not Connected";
                input.SetCorrectness(false);
            }
            else if (pipeFluidType == FluidPrototypeId.None)
            {
                input.msg = "Empty Pipe";
                input.SetCorrectness(false);
            }
            else if (!Constants.unpackerBoosterNodeValues.ContainsKey(pipeFluidType))
            {
                input.msg = "Wrong Fluid";
                input.SetCorrectness(false);
            }
            else
            {
                input.msg = "Connected";
                input.SetCorrectness(true);
            }
            
            // TryGetValue leaves fluidNodeValue at its default for an unlisted type, giving 0
            // effort. The lookup uses fluidType, so a static type is valued even if the pipe holds
            // another fluid.
            Constants.unpackerBoosterNodeValues.TryGetValue(fluidType, out var fluidNodeValue);
            boostAmount = fluidNodeValue.value;
            // Upgrade 0, a satisfied node 1 and a satisfied node 2 each double the value, so a
            // base of 5 with all three gives 40. nodeCount guards the extra nodes.
            if (prop->getUpgraded(0))
            {
                boostAmount *= 2;
            }
            if (prop->nodeCount > 1 && world.get(prop->getNode(1))->satisfied)
            {
                boostAmount *= 2;
            }
            if (prop->nodeCount > 2 && world.get(prop->getNode(2))->satisfied)
            {
                boostAmount *= 2;
            }
            
            UpdateFluidListTooltip(_fluidListTooltip, inputPoint);
        }
        
        
        // The effort is shown even when unpowered, worded as what the booster would contribute.
        _propTooltip.Q<Label>("effort").text = powered ? $"Contributing {boostAmount} effort" : $"Would contribute {boostAmount} effort";
    }

    /// <summary>
    /// Rows follow the order of unpackerBoosterNodeFluidTypes and take their values through the
    /// dictionary indexer, so every listed type must have an entry in unpackerBoosterNodeValues.
    /// </summary>
    public static TooltipElement BuildFluidListTooltip()
    {
        var tooltip = new TooltipElement();
        
        var header = new Label { text = "Boost Values:" };
        header.AddToClassList("hudtext");
        header.AddToClassList("tooltip-section-header");
        tooltip.Add(header);
        
        var itemsHeader = new VisualElement();
        itemsHeader.AddToClassList("fluid-list-header");
        var col1 = new Label { text = "Fluid" };
        col1.AddToClassList("header-fluid");
        var col2 = new Label { text = "Effort" };
        col2.AddToClassList("header-effort");
        itemsHeader.Add(col1);
        itemsHeader.Add(col2);
        tooltip.Add(itemsHeader);

        foreach (var fluidType in Constants.unpackerBoosterNodeFluidTypes)
        {
            var fluidEffortValue = Constants.unpackerBoosterNodeValues[fluidType].value;
            var fluidItem = new ConnectionPointStatusElement();
            fluidItem.AddToClassList("tooltip-fluid-item");
            fluidItem.direction = "";
            fluidItem.SetFluid(fluidType);
            fluidItem.msg = $"{fluidEffortValue}";
            fluidItem.SetNeutral();
            
            tooltip.Add(fluidItem);
        }
        
        return tooltip;
    }

    public static unsafe void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* inputPoint)
    {
        var pipeFluidType = inputPoint->connectedTo != null ? PiperMain.p.game.world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None;
        // Row i is read as the i-th fluid type; this relies on the query returning rows in the
        // order BuildFluidListTooltip added them.
        var fluidList = tooltip.Query<ConnectionPointStatusElement>(className: "tooltip-fluid-item").ToList();
        for (int i = 0; i < Constants.unpackerBoosterNodeFluidTypes.Length; i++)
        {
            var fluidType = Constants.unpackerBoosterNodeFluidTypes[i];
            // The highlight compares against the pipe's fluid only, ignoring the static type used
            // by the input row.
            var isHighlighted = fluidType == pipeFluidType;
            // Each row is reset to neutral before the highlight, so a previously highlighted fluid
            // clears.
            fluidList[i].SetNeutral();
            fluidList[i].SetHighlighted(isHighlighted);
        }
    }
}
