/*
 * Supplies the substrate maker's tooltips: a refund card when refund info is requested, otherwise
 * an item card for Shard or Substrate, shown only while a substrate is available.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class SubstrateMakerTooltipProvider : PropTooltipProvider
{
    public SubstrateMakerTooltipProvider(PropHandle propHandle) : base(propHandle) { }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Refund requests are answered before the Normal check, and return an empty list when the
        // prop is not refundable.
        if (requestedTags.HasFlag(TooltipRequestTags.PropRefund))
        {
            if (!isRefundable) return new List<VisualElement>();
            
            return new List<VisualElement> { PropRefundInfoTooltip.Create(propHandle) };
        }
        
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return new List<VisualElement>();

        // With nothing to collect, no item card is shown, even for a Normal request.
        if (PropLogic.getAvailableSubstrates(PiperMain.p.game.world) <= 0)
            return new List<VisualElement>();

        var itemType = SubstrateMakerBehaviour.HasRevealed(PiperMain.p.game.world)
            ? InventoryItemPrototypeId.Shard
            : InventoryItemPrototypeId.Substrate;
        return new List<VisualElement> { ItemInfoTooltip.Create(itemType) };
    }

    public override void updateTooltips(TooltipRequestTags requestedTags)
    {
        // nothing needed
    }
}
