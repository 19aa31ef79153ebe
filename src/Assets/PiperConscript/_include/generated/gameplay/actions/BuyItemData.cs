// Buy one item with Obtainium.
public struct BuyItemData {
    public InventoryItemPrototypeId itemToBuy;

    public static implicit operator InputAction(BuyItemData d) => new InputAction { type = InputActionType.BuyItem, data = { buyItem = d } };
}
