/// <summary>
/// Deconstructable single-item behaviour bound to the CollectableChairControl prop prototype.
/// </summary>
public class CollectableChairControlBehavior : DeconstructableSingleItemBehavior
{
	public CollectableChairControlBehavior()
		: base(PropPrototypeId.CollectableChairControl)
	{
	}
}
