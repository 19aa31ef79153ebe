/// <summary>
/// Plain collectable item behaviour bound to the CollectablePowerCell prop prototype.
/// </summary>
public class CollectablePowerCellBehavior : CollectableItemBehavior
{
	public CollectablePowerCellBehavior()
		: base(PropPrototypeId.CollectablePowerCell)
	{
	}
}
