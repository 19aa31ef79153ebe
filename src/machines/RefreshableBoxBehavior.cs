/// <summary>
/// Player-built refreshable loot fixed to the refreshable box prototype.
/// </summary>
public class RefreshableBoxBehavior : PlayerBuiltRefreshableLootBehavior {
    public RefreshableBoxBehavior() : base(PropPrototypeId.RefreshableBox) { }
}
