/// <summary>
/// Deconstructable single-item behaviour bound to the CollectableCanisterLong prop prototype.
/// </summary>
public class CollectableCanisterLongBehavior : DeconstructableSingleItemBehavior
{
	public CollectableCanisterLongBehavior()
		: base(PropPrototypeId.CollectableCanisterLong)
	{
	}
}
