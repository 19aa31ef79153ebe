/// <summary>
/// Multi-part collectable behaviour bound to the CollectableRifle prop prototype.
/// </summary>
public class CollectableRifleBehaviour : MultiPartCollectable
{
	public CollectableRifleBehaviour()
		: base(PropPrototypeId.CollectableRifle)
	{
	}
}
