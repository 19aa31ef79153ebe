/// <summary>
/// Prop view for a multi-part collectable whose panel-removed indicator shows whether part 1 is
/// collected, animating during updates and snapping instantly when the visual is reset.
/// </summary>
public class HabPanel4Behaviour : MultiPartCollectable
{
	public BaseIndicator panelRemovedIndicator;

	public HabPanel4Behaviour()
		: base(PropPrototypeId.HabPanel4)
	{
	}

	public override unsafe void updateVisualisation()
	{
		base.updateVisualisation();
		panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(1));
	}

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(1), instant: true);
	}
}
