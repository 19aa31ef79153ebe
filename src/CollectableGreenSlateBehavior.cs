/// <summary>
/// Plain collectable item behaviour bound to the CollectableGreenSlate prop prototype.
/// </summary>
public class CollectableGreenSlateBehavior : CollectableItemBehavior
{
	public CollectableGreenSlateBehavior()
		: base(PropPrototypeId.CollectableGreenSlate)
	{
	}
}
