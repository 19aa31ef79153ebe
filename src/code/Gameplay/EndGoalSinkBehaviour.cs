/*
 * Renders a refundable, movable sink machine whose single node takes in fluid and contributes
 * effort, and builds its tooltips. The particle effect runs only while the node is satisfied,
 * substrate is not halted and no substrates are available. Its burst is sized from the fluid's
 * effort value, doubled by each fitted upgrade. The tooltip provider builds its elements in
 * createTooltips, and updateTooltips finds them again by name or class, so creation must come
 * first. Effort is looked up from the connection point's static item type, while the pipe's
 * current fluid only drives the status text and the highlighted row.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.UIElements;

public class EndGoalSinkBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the old field name startingInput.
    /// </summary>
    [FormerlySerializedAs("startingInput")] public FluidPrototypeId editorOnly_startingInput = FluidPrototypeId.Matter;
    public ParticleSystemIndicator satisfiedSystem;

    public override bool IsRefundable => true;

    public EndGoalSinkBehaviour() : base(PropPrototypeId.EndGoalSink)
    {
    }

    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Connection and satisfaction are both read from node 0's satisfied flag.
    /// </summary>
    protected override unsafe bool IsConnected()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    protected override unsafe bool IsSatisfied()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        // On reset the particles start only for a satisfied, unhalted sink with zero available
        // substrates.
        var satisfied = IsSatisfied() && !PropLogic.IsSubstrateHalted(PiperMain.p.game.world);
        satisfiedSystem.SetState(satisfied && PropLogic.getAvailableSubstrates(PiperMain.p.game.world) == 0, true);
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        var world = PiperMain.p.game.world;
        // A halted substrate counts as unsatisfied for both the animator bool and the particles.
        var satisfied = IsSatisfied() && !PropLogic.IsSubstrateHalted(world);
        var animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetBool("satisfied", satisfied);
        }
        satisfiedSystem.SetState(satisfied, false);

        if (!satisfied)
        {
            {
                return;
            }
        }
        
        // Any available substrate switches the particles back off and skips the sizing below, so
        // they run only when the count is 0.
        var available = PropLogic.getAvailableSubstrates(world);
        var salarySatisfied = available > 0;
        satisfiedSystem.SetState(!salarySatisfied, false);
        if (salarySatisfied)
        {
            return;
        }
        
        var sink = propHandle.p;
        var connectionPoint = sink->getNode(0).p->getConnectionPoint(0).p;
        // Upgrades 0 and 1 each double the value. Example: a fluid worth 100 with both upgrades
        // becomes 400, giving 400 / 100 * 50 = 200 particles, a burst of 200 and an emission rate
        // of 40.
        float value = Constants.goalSinkNodeValues[connectionPoint->staticItemType].value;
        if (sink->getUpgraded(0)) value *= 2f;
        if (sink->getUpgraded(1)) value *= 2;
        var countToFlyBehind = 50f;
        var particleCount = value / 100f * countToFlyBehind;

        satisfiedSystem.SetBurstAmount(Mathf.CeilToInt(particleCount));
        satisfiedSystem.SetEmissionRate(particleCount / 5f);
    }
}

public class EndGoalSinkTooltipProvider : PropTooltipProvider
{
    protected override bool showVerbose => true;
    /// <summary>
    /// Built by BuildFluidListTooltip and refreshed on each update to highlight the pipe's current
    /// fluid.
    /// </summary>
    private TooltipElement _fluidListTooltip;
    /// <summary>
    /// One element per upgrade slot whose item type is not None, in prototype order; updateTooltips
    /// indexes it by counting the same slots.
    /// </summary>
    private readonly List<UpgradeStatusElement> _upgradeElements = new();

    public EndGoalSinkTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var result = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return result;
        }

        addActiveStatusTooltip(_propTooltip);

        var inputsLabel = new Label
        {
            text = "Inputs:"
        };
        inputsLabel.AddToClassList("hudtext");
        inputsLabel.AddToClassList("tooltip-section-header");
        _propTooltip.Add(inputsLabel);

        // Starts as a placeholder; updateTooltips rewrites its message and correctness from the
        // pipe.
        var omniInputElement = new ConnectionPointStatusElement();
        omniInputElement.AddToClassList("tooltip-input-item");
        omniInputElement.AddToClassList("tooltip-omni-input-item");
        omniInputElement.direction = "Input";
        omniInputElement.fluid = "Omni Input";
        omniInputElement.msg = "Not Connected";
        omniInputElement.SetCorrectness(false);
        _propTooltip.Add(omniInputElement);

        var omniNote = new Label
        {
            text = "Accepts all listed fluid types"
        };
        omniNote.AddToClassList("hudtext");
        omniNote.AddToClassList("tooltip-omni-note");
        _propTooltip.Add(omniNote);

        var outputHeader = new Label
        {
            text = "Produces:"
        };
        outputHeader.AddToClassList("hudtext");
        outputHeader.AddToClassList("tooltipsection");
        _propTooltip.extraContent.Add(outputHeader);

        // Named so that updateTooltips can find it and write the effort line.
        var outputCount = new Label { name = "outputcount" };
        outputCount.AddToClassList("hudtext");
        outputCount.style.marginLeft = new StyleLength(5f);
        _propTooltip.extraContent.Add(outputCount);

        _fluidListTooltip = BuildFluidListTooltip();
        result.Add(_fluidListTooltip);

        var upgradeRule = new VisualElement();
        upgradeRule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(upgradeRule);

        var upgrades = new Label
        {
            text = "Upgrades:"
        };
        upgrades.AddToClassList("hudtext");
        upgrades.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(upgrades);

        // Cleared first so a repeated createTooltips call does not leave stale entries ahead of
        // the new ones.
        _upgradeElements.Clear();
        foreach (var upgradeSlotPrototype in PropPrototypes.instance[PropPrototypeId.EndGoalSink].upgradeSlots)
        {
            if (upgradeSlotPrototype.itemType == InventoryItemPrototypeId.None)
            {
                continue;
            }

            var upgradeStatusElement = new UpgradeStatusElement();
            upgradeStatusElement.upgradeName = upgradeSlotPrototype.upgradeName;
            upgradeStatusElement.upgradeDesc = upgradeSlotPrototype.desc;
            upgradeStatusElement.SetItem(upgradeSlotPrototype.itemType);
            upgradeStatusElement.SetActive(false);
            _upgradeElements.Add(upgradeStatusElement);
            _propTooltip.extraContent.Add(upgradeStatusElement);
        }

        return result;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return;
        }

        var sink = propHandle.p;
        var node = sink->getNode(0).p;
        var cp = node->getConnectionPoint(0).p;
        var connectedToPipe = cp->connectedTo != null;

        // Status precedence: no pipe gives "Not Connected", an empty pipe gives "Empty Pipe", a
        // fluid absent from goalSinkNodeValues gives "Wrong Fluid", and anything else gives
        // "Connected".
        var omniElement = _propTooltip.Q<ConnectionPointStatusElement>(classes: "tooltip-omni-input-item");
        if (!connectedToPipe)
        {
            omniElement.msg = "Not Connected";
            omniElement.SetCorrectness(false);
        }
        else
        {
            var pipeStatus = PiperMain.p.game.world.get(cp->connectedTo);
            var currentPipeItem = pipeStatus->currentItemType;

            if (currentPipeItem == FluidPrototypeId.None)
            {
                omniElement.msg = "Empty Pipe";
                omniElement.SetCorrectness(false);
            }
            else if (!Constants.goalSinkNodeValues.ContainsKey(currentPipeItem))
            {
                omniElement.msg = "Wrong Fluid";
                omniElement.SetCorrectness(false);
            }
            else
            {
                omniElement.msg = "Connected";
                omniElement.SetCorrectness(true);
            }
        }

        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);

        // Uses the connection point's static type, not the pipe's current fluid, and doubles once
        // for each fitted upgrade in slots 0 and 1, as the behaviour does. A value of 25 with one
        // upgrade reads "Contributing 50 effort" while satisfied.
        float value = Constants.goalSinkNodeValues[cp->staticItemType].value;
        if (sink->getUpgraded(0))
        {
            value *= 2f;
        }

        if (sink->getUpgraded(1))
        {
            value *= 2f;
        }
        _propTooltip.Q<Label>("outputcount").text = node->satisfied ? $"Contributing {value} effort" : $"Would contribute {value} effort";
        UpdateFluidListTooltip(_fluidListTooltip, cp);

        var upgrades = PropPrototypes.instance[PropPrototypeId.EndGoalSink].upgradeSlots;
        var elementIndex = 0;
        foreach (var upgradeSlotPrototype in upgrades)
        {
            if (upgradeSlotPrototype.itemType == InventoryItemPrototypeId.None)
            {
                continue;
            }

            // elementIndex advances only for slots that have an item, matching the order in which
            // createTooltips filled _upgradeElements.
            _upgradeElements[elementIndex].SetActive(sink->getUpgraded(upgradeSlotPrototype.group));
            elementIndex++;
        }
    }

    /// <summary>
    /// Adds one neutral row per entry of goalSinkNodeFluidTypes, in that order, each showing its
    /// effort value; UpdateFluidListTooltip relies on that order.
    /// </summary>
    public static TooltipElement BuildFluidListTooltip()
    {
        var tooltip = new TooltipElement();

        var fluidListHeader = new Label
        {
            text = "Accepted Fluids:"
        };
        fluidListHeader.AddToClassList("hudtext");
        fluidListHeader.AddToClassList("tooltip-section-header");
        tooltip.Add(fluidListHeader);

        var listHeader = new VisualElement();
        listHeader.AddToClassList("fluid-list-header");
        var fluidHeader = new Label
        {
            text = "Fluid"
        };
        fluidHeader.AddToClassList("header-fluid");
        var effortHeader = new Label
        {
            text = "Effort"
        };
        effortHeader.AddToClassList("header-effort");
        listHeader.Add(fluidHeader);
        listHeader.Add(effortHeader);
        tooltip.Add(listHeader);

        foreach (var fluidType in Constants.goalSinkNodeFluidTypes)
        {
            var effortValue = Constants.goalSinkNodeValues[fluidType].value;
            var fluidElement = new ConnectionPointStatusElement();
            fluidElement.AddToClassList("tooltip-fluid-item");
            fluidElement.direction = "";
            fluidElement.SetFluid(fluidType);
            fluidElement.msg = $"{effortValue}";
            fluidElement.SetNeutral();
            tooltip.Add(fluidElement);
        }

        return tooltip;
    }

    public static unsafe void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* connectionPoint)
    {
        var connectedToPipe = connectionPoint->connectedTo != null;
        var currentPipeItem = FluidPrototypeId.None;
        if (connectedToPipe)
        {
            currentPipeItem = PiperMain.p.game.world.get(connectionPoint->connectedTo)->currentItemType;
        }

        // Rows are matched to fluid types by index, so this list must line up with
        // goalSinkNodeFluidTypes as BuildFluidListTooltip laid it out. Each row is reset to
        // neutral, and only the row for the pipe's current fluid is highlighted.
        var fluidElements = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-fluid-item").ToList();
        for (var i = 0; i < Constants.goalSinkNodeFluidTypes.Length; i++)
        {
            var fluidType = Constants.goalSinkNodeFluidTypes[i];
            var isCurrentFluid = fluidType == currentPipeItem;
            fluidElements[i].SetNeutral();
            fluidElements[i].SetHighlighted(isCurrentFluid);
        }
    }
}
