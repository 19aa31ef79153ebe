/// <summary>
/// A recipe with an output item and amount, input item-amount pairs, a craft time and a slot count.
/// HasInput is false when inputs is null or empty.
/// </summary>
public class SlotCrafterRecipe {
    public InventoryItemPrototypeId outputId;
    public int outputAmount;
    public (InventoryItemPrototypeId id, int amount)[] inputs;
    public int craftTime;
    public int slotsAvailable;
    public bool HasInput
    {
        get {
            return inputs != null && inputs.Length > 0;
        }
    }
}
