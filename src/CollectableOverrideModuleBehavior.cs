/// <summary>
/// Plain collectable item behaviour bound to the CollectableOverrideModule prop prototype.
/// </summary>
public class CollectableOverrideModuleBehavior : CollectableItemBehavior
{
	public CollectableOverrideModuleBehavior()
		: base(PropPrototypeId.CollectableOverrideModule)
	{
	}
}
