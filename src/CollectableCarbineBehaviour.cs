/// <summary>
/// Multi-part collectable behaviour bound to the CollectableCarbine prop prototype.
/// </summary>
public class CollectableCarbineBehaviour : MultiPartCollectable
{
	public CollectableCarbineBehaviour()
		: base(PropPrototypeId.CollectableCarbine)
	{
	}
}
