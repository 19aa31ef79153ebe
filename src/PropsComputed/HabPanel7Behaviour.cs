/// <summary>
/// Multi-part collectable whose panel-removed indicator is on only while part 0 is collected and
/// part 2 is not. It animates during updates and is set instantly when the visual is reset.
/// </summary>
public class HabPanel7Behaviour : MultiPartCollectable
{
	public BaseIndicator panelRemovedIndicator;

	public HabPanel7Behaviour()
		: base(PropPrototypeId.HabPanel7)
	{
	}

	public unsafe override void updateVisualisation()
	{
		base.updateVisualisation();
		panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0) && !propHandle.p->data.multiPart.getCollected(2));
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0) && !propHandle.p->data.multiPart.getCollected(2), instant: true);
	}
}
