// Remove a prop, refunding its craft cost and its upgrades.
public struct RemovePropWithCraftCostRefundData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(RemovePropWithCraftCostRefundData d) => new InputAction { type = InputActionType.RemovePropWithCraftCostRefund, data = { removePropWithCraftCostRefund = d } };
}
