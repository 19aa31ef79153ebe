/// <summary>
/// Plain collectable item behaviour bound to the CollectableComponent prop prototype.
/// </summary>
public class CollectableComponentBehavior : CollectableItemBehavior
{
	public CollectableComponentBehavior()
		: base(PropPrototypeId.CollectableComponent)
	{
	}
}
