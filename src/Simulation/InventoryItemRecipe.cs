// What buying an item costs, in Obtainium (PropLogic.tryBuyItem).
public class InventoryItemRecipe {
    public int cost;
}
