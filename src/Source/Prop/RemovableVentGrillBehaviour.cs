/// <summary>
/// Deconstructable single-item vent grill prop whose primary action keeps the base enabled state
/// and error but reads Remove grill.
/// </summary>
public class RemovableVentGrillBehaviour : DeconstructableSingleItemBehavior
{
    public RemovableVentGrillBehaviour() : base(PropPrototypeId.RemovableVentGrill)
    {
    }

    public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        base.GetPrimaryVerb(out text, out actionEnabled, out errorMessage);
        text = "Remove grill";
    }
}
