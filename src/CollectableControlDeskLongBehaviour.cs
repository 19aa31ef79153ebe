/// <summary>
/// Multi-part collectable behaviour bound to the CollectableControlDeskLong prop prototype.
/// </summary>
public class CollectableControlDeskLongBehaviour : MultiPartCollectable
{
	public CollectableControlDeskLongBehaviour()
		: base(PropPrototypeId.CollectableControlDeskLong)
	{
	}
}
