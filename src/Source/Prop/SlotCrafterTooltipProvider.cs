/*
 * Builds and refreshes the tooltip of a slot crafting machine. A refund request short-circuits to
 * a single refund tooltip; a Normal request adds an active-status line, the current output and
 * time remaining, the fluid need, one entry per prototype upgrade slot, and a separate recipe
 * tooltip in the returned list. updateTooltips relies on the labels' names and on _upgradeElements
 * keeping the prototype's slot order.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

public class SlotCrafterTooltipProvider : PropTooltipProvider
{
    /// <summary>
    /// Built for the recipe selected when the tooltips were created; updates only refresh its
    /// have-status.
    /// </summary>
    private RecipeInfoTooltip _recipeTooltip;
    /// <summary>
    /// Upgrade entries in the same order as the prototype's upgrade slots, matched by index during
    /// updates.
    /// </summary>
    private List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();

    public SlotCrafterTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    unsafe PropPrototypeId PropPrototypeId => propHandle.p->prototypeId;

    static SlotCrafterRecipe GetCurrentRecipe(PropHandle propHandle)
    {
        return SlotCrafterBehavior.GetCurrentRecipe(propHandle);
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if (requestedTags.HasFlag(TooltipRequestTags.PropRefund))
        {
            // Refund requests never reach the base tooltips; a non-refundable prop yields an empty
            // list.
            if (!isRefundable)
                return new List<VisualElement>();

            return new List<VisualElement>() { PropRefundInfoTooltip.CreateForSlotCrafter(propHandle) };
        }

        var baseTooltips = base.createTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return baseTooltips;

        addActiveStatusTooltip(_propTooltip);

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(rule);
        
        var currentRecipe = new Label { text = "Currently crafting:" };
        currentRecipe.AddToClassList("hudtext");
        currentRecipe.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(currentRecipe);
        
        var name = new Label { name = "crafting-item" };
        name.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(name);
        
        var time = new Label { name = "crafting-timer" };
        time.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(time);
        
        addFluidOnlyNeedTooltip(propHandle, _propTooltip);

        // Upgrade indication
        var upgradeSlots = PropPrototypes.instance[PropPrototypeId].upgradeSlots;
        // Cleared so that creating the tooltips again does not keep entries from an earlier build.
        _upgradeElements.Clear();
        if (upgradeSlots.Count > 0)
        {
            var rule2 = new VisualElement();
            rule2.AddToClassList("tooltip-rule");
            _propTooltip.extraContent.Add(rule2);
            var upgradesLabel = new Label { text = "Upgrades:" };
            upgradesLabel.AddToClassList("hudtext");
            upgradesLabel.AddToClassList("tooltip-section-header");
            _propTooltip.extraContent.Add(upgradesLabel);

            foreach (var slot in upgradeSlots)
            {
                var elem = new UpgradeStatusElement();
                elem.upgradeName = slot.upgradeName;
                elem.upgradeDesc = slot.desc;
                elem.SetItem(slot.itemType);
                elem.SetActive(false); // Default to inactive, rely on periodic updates for state
                _upgradeElements.Add(elem);
                _propTooltip.extraContent.Add(elem);
            }
        }
        
        // When Create gives null, no recipe tooltip is added and updates skip it.
        _recipeTooltip = RecipeInfoTooltip.Create(GetCurrentRecipe(propHandle), propHandle);
        if (_recipeTooltip != null)
        {
            baseTooltips.Add(_recipeTooltip);
        }
        
        return baseTooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        
       if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
       {
            return;
       }

        // Active reflects whether the machine's nodes are satisfied, not whether any slot is ready
        // to craft.
        var satisfied = PropLogic.slotCrafterNodesSatisfied(PiperMain.p.game.world, propHandle.p);

        var satisfiedStatus = _propTooltip?.Q<StatusElement>("satisfied");
        if (satisfiedStatus != null)
        {
            satisfiedStatus.status = satisfied ? "Active" : "Inactive";
            satisfiedStatus.SetCorrectness(satisfied);
        }
        
        var nameLabel = _propTooltip?.extraContent.Q<Label>("crafting-item");
        if (nameLabel != null)
        {
            var recipe = GetCurrentRecipe(propHandle);
            // With no valid recipe the label keeps its previous text; otherwise it reads as the
            // output item's name followed by x and the output amount.
            if (recipe != null)
            {
                var outputItem = InventoryItemPrototypes.instance[recipe.outputId];
                nameLabel.text = $"{outputItem.name} x{recipe.outputAmount}";
            }
        }

        var timeLabel = _propTooltip?.extraContent.Q<Label>("crafting-timer");
        if (timeLabel != null)
        {
            timeLabel.text = FormatTimeRemaining(propHandle);
        }
        
        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        
        _recipeTooltip?.UpdateHaveStatus();

        // Update Upgrade Indicators
        var prop = propHandle.p;
        var slots = PropPrototypes.instance[PropPrototypeId].upgradeSlots;
        // Bounded by both counts so a slot list that differs from the one used at creation cannot
        // index past the entries; each entry reflects the upgrade state of its slot's group.
        for (var i = 0; i < slots.Count && i < _upgradeElements.Count; i++)
        {
            var slot = slots[i];
            _upgradeElements[i].SetActive(prop->getUpgraded(slot.group));
        }
    }

    private static unsafe string FormatTimeRemaining(PropHandle propHandle)
    {
        // UInt64.MaxValue marks an idle machine.
        if (propHandle.p->data.slotCrafter.nextMakeTick == UInt64.MaxValue)
            return "Idle";
        
        // Remaining ticks divided by 60 give seconds, so 90 ticks reads as 1.5 seconds.
        var timeSeconds = (propHandle.p->data.slotCrafter.nextMakeTick - PiperMain.p.game.world.data.currentTick) / 60d;
        return "Ready in " + Utils.formatSecondsAsTime(timeSeconds);
    }
}
