/// <summary>
/// Refreshable loot that is refundable, for any prototype passed in.
/// </summary>
public class PlayerBuiltRefreshableLootBehavior : RefreshableLootBehavior {

    public override bool IsRefundable => true;
    public PlayerBuiltRefreshableLootBehavior(PropPrototypeId id) : base(id) {}
}
