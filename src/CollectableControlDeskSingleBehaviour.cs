/// <summary>
/// Multi-part collectable behaviour bound to the CollectableControlDeskSingle prop prototype.
/// </summary>
public class CollectableControlDeskSingleBehaviour : MultiPartCollectable
{
	public CollectableControlDeskSingleBehaviour()
		: base(PropPrototypeId.CollectableControlDeskSingle)
	{
	}
}
