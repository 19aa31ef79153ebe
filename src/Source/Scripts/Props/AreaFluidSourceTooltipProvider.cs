/*
 * Adds a capacity line to an area fluid source's tooltip. When the Normal tag is requested,
 * createTooltips adds a label named "capacity". updateTooltips fills that label with the current
 * occupancy and capacity from PropLogic, for example "Capacity: 3 / 8".
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class AreaFluidSourceTooltipProvider : PropTooltipProvider
{
    public AreaFluidSourceTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    /// <summary>
    /// Switches the base provider into verbose mode for this prop.
    /// </summary>
    protected override bool showVerbose => true;

    public unsafe override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        List<VisualElement> trackedElements = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return trackedElements;
        }

        var capacityLabel = new Label { name = "capacity" };
        capacityLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(capacityLabel);

        return trackedElements;
    }

    public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return;
        }

        World world = PiperMain.p.game.world;

        int count = PropLogic.GetAreaFluidSourceOccupancy(world, propHandle, default);
        int capacity = PropLogic.GetAreaFluidSourceCapacity(world, propHandle);
        // Found by name, so this needs createTooltips to have added the label under the Normal
        // tag.
        _propTooltip.Q<Label>("capacity").text = string.Format("Capacity: {0} / {1}",
                    count,
                    capacity);
    }
}
