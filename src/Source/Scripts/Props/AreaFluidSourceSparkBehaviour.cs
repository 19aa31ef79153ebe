/// <summary>
/// Binds the shared area fluid source visuals to the spark prototype id.
/// </summary>
public class AreaFluidSourceSparkBehaviour : AreaFluidSourceBehaviour
{
    public AreaFluidSourceSparkBehaviour() : base(PropPrototypeId.AreaFluidSourceSpark)
    {
    }
}
