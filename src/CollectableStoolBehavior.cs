/// <summary>
/// Deconstructable single item for the stool prop that overrides the interaction time to 1 and uses
/// the DeconstructHold crosshair.
/// </summary>
public class CollectableStoolBehavior : DeconstructableSingleItemBehavior
{
	public CollectableStoolBehavior()
		: base(PropPrototypeId.CollectableStool)
	{
	}

	public override float interactionTime()
	{
		return 1f;
	}

	public override CrosshairStyle GetCrosshairStyle()
	{
		return CrosshairStyle.DeconstructHold;
	}
}
