/// <summary>
/// Plain collectable item behaviour bound to the CollectablePlasmaCell prop prototype.
/// </summary>
public class CollectablePlasmaCellBehavior : CollectableItemBehavior
{
	public CollectablePlasmaCellBehavior()
		: base(PropPrototypeId.CollectablePlasmaCell)
	{
	}
}
