/*
 * Builds and refreshes the sublimator's hover tooltip. createTooltips adds an active status, empty
 * "stored" and "next" labels, the fluid-need section and a Slate item card. updateTooltips later
 * finds those labels by name and fills them from the prop's itemMaker data and the world tick, so
 * both methods must use the same element names.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class SublimatorTooltipProvider : PropTooltipProvider
{
    public SublimatorTooltipProvider(PropHandle propHandle) : base(propHandle) { }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var tooltips = base.createTooltips(requestedTags);
        // Requests without the Normal tag get only the base tooltips, and the same check in
        // updateTooltips skips filling them.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return tooltips;
        
        addActiveStatusTooltip(_propTooltip);
        
        var stored = new Label { name = "stored" };
        stored.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(stored);
        
        var next = new Label { name = "next" };
        next.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(next);
        
        addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
        
        tooltips.Add(ItemInfoTooltip.Create(InventoryItemPrototypeId.Slate));
        
        return tooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return;
        
        var world = PiperMain.p.game.world;
        var prop = propHandle.p;
        
        // Node 0's satisfied flag is the active state shown to the player.
        bool satisfied = propHandle.p->getNode(0).p->satisfied;
        // The null-conditional lookup lets the status part be skipped when no "satisfied" element
        // exists.
        var status = _propTooltip?.Q<StatusElement>("satisfied");
        if (status != null)
        {
            status.status = satisfied ? "Active" : "Inactive";
            status.SetCorrectness(satisfied);
        }
        
        _propTooltip.Q<Label>("stored").text = $"Stored Slate: {prop->data.itemMaker.storedCount} / {prop->data.itemMaker.maxStored}";
        
        var label = _propTooltip.Q<Label>("next");
        
        // The countdown shows only while the machine is active and storage has room; otherwise the
        // label is hidden.
        var showNext = satisfied && prop->data.itemMaker.storedCount < prop->data.itemMaker.maxStored;
        label.style.display = showNext ? DisplayStyle.Flex : DisplayStyle.None;
        if (showNext)
        {
            // Remaining ticks are divided by TICKS_PER_SECOND. For example, if that were 60, a
            // next make at tick 1300 with the current tick at 1000 would show 5 seconds.
            label.text = $"Time until next: {Utils.formatSecondsAsTime((prop->data.itemMaker.nextMakeTick - world.data.currentTick) / Constants.TICKS_PER_SECOND)}";
        }
        
        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
    }
}
