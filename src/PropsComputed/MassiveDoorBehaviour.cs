/// <summary>
/// Door bound to the MassiveDoor prototype, adding nothing to the base door.
/// </summary>
public class MassiveDoorBehaviour : DoorBehaviour
{
	public MassiveDoorBehaviour()
		: base(PropPrototypeId.MassiveDoor)
	{
	}
}
