// Junk and lamps: the mesh shown, the item it gives and the item needed to break it down.
public struct JunkExtraData {
    public int meshIndex;
    public InventoryItemPrototypeId givenItem;
    public InventoryItemPrototypeId neededItem;
}
