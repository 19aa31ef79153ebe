using UnityEngine;

// An inventory item: its name and description, HUD tint, how many a salvaged one counts for (stackMod), what buying
// one costs, and the prop it places, if any.
public class InventoryItemPrototype {
    public InventoryItemPrototypeId id;
    public string name;
    public string description;
    public Color color = Color.white;
    public int stackMod = 1;
    public InventoryItemRecipe recipe;
    public PropPrototypeId placedBuildingId;
}
