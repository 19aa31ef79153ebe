/// <summary>
/// Player-built refreshable loot behaviour bound to the RefreshableTank prototype.
/// </summary>
public class RefreshableTankBehavior : PlayerBuiltRefreshableLootBehavior
{
    public RefreshableTankBehavior() : base(PropPrototypeId.RefreshableTank)
    {
    }
}
