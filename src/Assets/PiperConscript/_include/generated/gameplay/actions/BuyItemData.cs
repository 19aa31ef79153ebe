// Buy one item with Obtainium: that inserted into the Vending Machine `prop`.
public struct BuyItemData {
    public InventoryItemPrototypeId itemToBuy;
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(BuyItemData d) => new InputAction { type = InputActionType.BuyItem, data = { buyItem = d } };
}
