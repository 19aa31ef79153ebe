/// <summary>
/// Multi-part collectable behaviour bound to the CollectableSlideRack prop prototype.
/// </summary>
public class CollectableSlideRackBehaviour : MultiPartCollectable
{
	public CollectableSlideRackBehaviour()
		: base(PropPrototypeId.CollectableSlideRack)
	{
	}
}
