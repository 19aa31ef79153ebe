/// <summary>
/// Prop view for a multi-part collectable whose terminal-removed indicator shows whether part 1 is
/// collected, animating during updates and snapping instantly when the visual is reset.
/// </summary>
public class HabPanel1Behaviour : MultiPartCollectable
{
	public BaseIndicator terminalRemovedIndicator;

	public HabPanel1Behaviour()
		: base(PropPrototypeId.HabPanel1)
	{
	}

	public override unsafe void updateVisualisation()
	{
		base.updateVisualisation();
		terminalRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(1));
	}

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		terminalRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(1), instant: true);
	}
}
