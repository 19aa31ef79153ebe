using UnityEngine;

// A recipe button on a Vending Machine, for one item: its indicator is lit while the machine's chosen recipe is that item.
public class RecipeSelector : MonoBehaviour
{
    public InventoryItemPrototypeId recipe;
    public BaseIndicator selectedIndicator;

    public void setOwnerRecipe(InventoryItemPrototypeId ownerRecipe)
    {
        selectedIndicator.SetState(ownerRecipe == recipe);
    }
}
