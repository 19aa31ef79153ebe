/*
 * Shows a machine's finished items as a stacked count and lets the player collect them. SetAmount
 * clamps the count, updates the optional indicators and toggles the collider. Interact queues a
 * collect request and empties the slot at once.
 */
using UnityEngine;
using Math = System.Math;

public class StackOutputSlot : MachinePart, IInteractable {
    public BaseIndicator hasItemIndicator;
    public StackingIndicator itemAmountIndicator;

    public InventoryItemPrototypeId containedItem;
    public int amount;
    public int maxAmount;

    public void SetAmount(int newAmount) {
        this.amount = Math.Min(newAmount, maxAmount);

        if (hasItemIndicator != null) {
            hasItemIndicator.SetState(this.amount > 0);
        }
        if (itemAmountIndicator != null) {
            itemAmountIndicator.SetState(this.amount);
        }

        // With the collider off, an empty slot cannot be aimed at or interacted with.
        this.GetComponent<Collider>().enabled = this.amount > 0;
    }

    public bool IsFull() {
        // Equality suffices only because SetAmount never stores more than maxAmount.
        return amount == maxAmount;
    }

    public void ClearToInventory() {
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        InventoryItemPrototype item = InventoryItemPrototypes.instance[containedItem];
        text = $"Take {item.name} x{this.amount}";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode) {
        // Alert the planet to take these items
        PiperMain.p.game.inputActionManager.add(new CollectMakerOutputData() {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>())
        });
        // The slot empties locally right after queuing, without waiting for the request to be
        // processed.
        this.SetAmount(0);
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return amount > 0;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }
}
