using UnityEngine.UIElements;

public class FridgeZoneTooltipProvider : PropTooltipProvider
{
	protected override bool showVerbose => true;

	public FridgeZoneTooltipProvider(PropHandle propHandle)
		: base(propHandle)
	{
	}

    /// <summary>
    /// Describes what tooltips to show and the contents of those tooltips for a specific prop
    /// </summary>
    /// <param name="requestedTags">Informs us as to which subset of tooltips we should fetch</param>
    /// <returns>The view of the tooltips we wish to be shown</returns>
	public override System.Collections.Generic.List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		System.Collections.Generic.List<VisualElement> list = base.createTooltips(requestedTags);
		// The label is only created for Normal requests. updateTooltips uses the same check, so it
		// never looks up a label that was not added.
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return list;
		}
		// The name "capacity" must match the lookup in updateTooltips.
		Label label = new Label
		{
			name = "capacity"
		};
		label.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label);
		return list;
	}

    /// <summary>
    /// Updates the tooltips for a specific prop
    /// </summary>
    /// <param name="requestedTags">Informs us as to which subset of tooltips we should update</param>
	public override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return;
		}
		World world = PiperMain.p.game.world;
		// An empty handle is passed as the third argument.
		int fridgeZoneOccupancy = PropLogic.GetFridgeZoneOccupancy(world, propHandle, default(PropHandle));
		int fridgeZoneCapacity = PropLogic.GetFridgeZoneCapacity(world, propHandle);
		// Shows occupancy over capacity, for example "Capacity: 3 / 8". It is refreshed on every
		// update.
		_propTooltip.Q<Label>("capacity").text = $"Capacity: {fridgeZoneOccupancy} / {fridgeZoneCapacity}";
	}
}
