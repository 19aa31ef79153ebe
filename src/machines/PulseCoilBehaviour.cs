/// <summary>
/// Multi-part collectable fixed to the pulse coil prototype.
/// </summary>
public class PulseCoilBehaviour : MultiPartCollectable
{
    public PulseCoilBehaviour() : base(PropPrototypeId.PulseCoil)
    {
    }
}
