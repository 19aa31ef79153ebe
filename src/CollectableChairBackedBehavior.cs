/// <summary>
/// Deconstructable single-item behaviour bound to the CollectableChairBacked prop prototype.
/// </summary>
public class CollectableChairBackedBehavior : DeconstructableSingleItemBehavior
{
	public CollectableChairBackedBehavior()
		: base(PropPrototypeId.CollectableChairBacked)
	{
	}
}
