// Choose a slot crafter's recipe by index.
public struct SlotCrafterChangeRecipeData {
    public PropNetworkIdentifier prop;
    public int recipe;

    public static implicit operator InputAction(SlotCrafterChangeRecipeData d) => new InputAction { type = InputActionType.SlotCrafterChangeRecipe, data = { slotCrafterChangeRecipe = d } };
}
