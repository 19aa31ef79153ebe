/// <summary>
/// Single-item deconstructable behaviour fixed to the pump cap box prototype.
/// </summary>
public class PumpCapBoxBehaviour : DeconstructableSingleItemBehavior {
    public PumpCapBoxBehaviour() : base(PropPrototypeId.PumpCapBox) {}
}
