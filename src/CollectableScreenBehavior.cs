/// <summary>
/// Deconstructable single-item behaviour bound to the CollectableScreen prop prototype.
/// </summary>
public class CollectableScreenBehavior : DeconstructableSingleItemBehavior
{
	public CollectableScreenBehavior()
		: base(PropPrototypeId.CollectableScreen)
	{
	}
}
