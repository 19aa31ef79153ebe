/// <summary>
/// Multi-part collectable behaviour bound to the CollectableDrone prop prototype.
/// </summary>
public class CollectableDroneBehavior : MultiPartCollectable
{
	public CollectableDroneBehavior()
		: base(PropPrototypeId.CollectableDrone)
	{
	}
}
