/// <summary>
/// Plain prop behaviour bound to the DoubleSlideLocker prototype, with no logic of its own.
/// </summary>
public class DoubleSlideLockerBehaviour : PropBehaviour
{
    public DoubleSlideLockerBehaviour() : base(PropPrototypeId.DoubleSlideLocker)
    {
    }
}
