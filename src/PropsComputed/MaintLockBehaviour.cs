/// <summary>
/// Door whose Update sets the animation and open indicators each frame from the stored open flag.
/// It sets the access indicator from the world's access check. The open and access indicators may
/// be unset.
/// </summary>
public class MaintLockBehaviour : DoorBehaviour
{
	public MaintLockBehaviour()
		: base(PropPrototypeId.MaintLock)
	{
	}

	public unsafe override void Update()
	{
		bool doorOpen = propHandle.p->data.door.doorOpen;
		doorAnimIndicator.SetState(doorOpen);
		if (openIndicator != null)
		{
			openIndicator.SetState(doorOpen);
		}
		if (doorAccessPossibleIndicator != null)
		{
			doorAccessPossibleIndicator.SetState(propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world));
		}
	}
}
