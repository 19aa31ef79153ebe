/// <summary>
/// Prop view for a multi-part collectable whose panel-removed indicator shows whether part 0 is
/// collected, animating during updates and snapping instantly when the visual is reset.
/// </summary>
public class HabPanel8Behaviour : MultiPartCollectable
{
	public BaseIndicator panelRemovedIndicator;

	public HabPanel8Behaviour()
		: base(PropPrototypeId.HabPanel8)
	{
	}

	public override unsafe void updateVisualisation()
	{
		base.updateVisualisation();
		panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0));
	}

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0), instant: true);
	}
}
