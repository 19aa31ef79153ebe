/// <summary>
/// Multi-part collectable behaviour bound to the CollectableCanisterCrate prop prototype.
/// </summary>
public class CollectableCanisterCrateBehaviour : MultiPartCollectable
{
	public CollectableCanisterCrateBehaviour()
		: base(PropPrototypeId.CollectableCanisterCrate)
	{
	}
}
