using UnityEngine;

// A recipe button on a Vending Machine, for one item: a click buys it with the Obtainium inserted into the machine
// (BuyItem); its indicator is lit while the machine's chosen recipe is that item.
public class RecipeSelector : MonoBehaviour, IInteractable
{
    public InventoryItemPrototypeId recipe;
    public BaseIndicator selectedIndicator;

    public void setOwnerRecipe(InventoryItemPrototypeId ownerRecipe)
    {
        selectedIndicator.SetState(ownerRecipe == recipe);
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var item = InventoryItemPrototypes.instance[recipe];
        text = $"Buy {item.name} ({item.recipe.cost} Obtainium)";
        actionEnabled = GetComponentInParent<VendingMachineBehaviour>().propHandle.p->data.itemMaker.inputCount >= item.recipe.cost;
        errorMessage = actionEnabled ? "" : $"Insert {item.recipe.cost} Obtainium";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new BuyItemData
        {
            itemToBuy = recipe,
            prop = new PropNetworkIdentifier(GetComponentInParent<VendingMachineBehaviour>())
        });
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        GetPrimaryVerb(out _, out bool actionEnabled, out _);
        return actionEnabled;
    }

    public GameObject GetGameObject() => gameObject;
}
