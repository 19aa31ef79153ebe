/// <summary>
/// Plain prop behaviour bound to the SourceFlux prototype, with no added logic.
/// </summary>
public class SourceFluxBehaviour : PropBehaviour
{
    public SourceFluxBehaviour() : base(PropPrototypeId.SourceFlux)
    {
    }
}
