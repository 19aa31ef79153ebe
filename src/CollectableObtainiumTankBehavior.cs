/// <summary>
/// Multi-part collectable behaviour bound to the CollectableObtainiumTank prop prototype.
/// </summary>
public class CollectableObtainiumTankBehavior : MultiPartCollectable
{
	public CollectableObtainiumTankBehavior()
		: base(PropPrototypeId.CollectableObtainiumTank)
	{
	}
}
