/// <summary>
/// Deconstructable single-item behaviour bound to the CollectableCanisterShort prop prototype.
/// </summary>
public class CollectableCanisterShortBehavior : DeconstructableSingleItemBehavior
{
	public CollectableCanisterShortBehavior()
		: base(PropPrototypeId.CollectableCanisterShort)
	{
	}
}
