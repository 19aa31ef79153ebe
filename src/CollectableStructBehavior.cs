/// <summary>
/// Deconstructable single item for the CollectableStruct prop that uses the DeconstructHold
/// crosshair.
/// </summary>
public class CollectableStructBehavior : DeconstructableSingleItemBehavior
{
	public CollectableStructBehavior()
		: base(PropPrototypeId.CollectableStruct)
	{
	}

	public override CrosshairStyle GetCrosshairStyle()
	{
		return CrosshairStyle.DeconstructHold;
	}
}
