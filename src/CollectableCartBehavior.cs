/// <summary>
/// Deconstructable single-item behaviour bound to the CollectableCart prop prototype.
/// </summary>
public class CollectableCartBehavior : DeconstructableSingleItemBehavior
{
	public CollectableCartBehavior()
		: base(PropPrototypeId.CollectableCart)
	{
	}
}
