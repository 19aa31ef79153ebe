/*
 * For Normal requests, adds a yield line to refreshable-loot tooltips stating how many of the
 * given item a full container pays out.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class PlayerBuiltRefreshableLootTooltipProvider : RefreshableLootTooltipProvider {
    
    public PlayerBuiltRefreshableLootTooltipProvider(PropHandle propHandle) : base(propHandle) { }

    public unsafe override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        var tooltips = base.createTooltips(requestedTags);
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return tooltips;
        }

        // Full yield is slots times amount per pull, e.g. 3 slots of 2 each gives "Yields 6 ...
        // when full".
        int total = propHandle.p->data.refreshable.maxAmount*propHandle.p->data.refreshable.amountPerPull;
        string itemGivenName = InventoryItemPrototypes.instance[propHandle.p->data.refreshable.givenItem].name;

        Label yields = new Label {
            name = "yield",
            text = "Yields " + total + " " + itemGivenName + " when full"
        };
        yields.AddToClassList("hudtext");
        // The line goes into the tooltip's extra content rather than into the returned list.
        _propTooltip.extraContent.Add(yields);

        return tooltips;
    }

}
