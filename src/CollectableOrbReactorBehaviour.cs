/// <summary>
/// Multi-part collectable behaviour bound to the CollectableOrbReactor prop prototype.
/// </summary>
public class CollectableOrbReactorBehaviour : MultiPartCollectable
{
	public CollectableOrbReactorBehaviour()
		: base(PropPrototypeId.CollectableOrbReactor)
	{
	}
}
