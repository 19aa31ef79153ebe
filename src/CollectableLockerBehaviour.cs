/// <summary>
/// Multi-part collectable behaviour bound to the CollectableLocker prop prototype.
/// </summary>
public class CollectableLockerBehaviour : MultiPartCollectable
{
	public CollectableLockerBehaviour()
		: base(PropPrototypeId.CollectableLocker)
	{
	}
}
