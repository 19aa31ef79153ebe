using UnityEngine;

// A slot of a slot crafter (slotIndex 0, 1, ...) or, with slotIndex -1, its recipe button. A click pays the slot's
// ingredients, takes them back or takes its output (SlotCrafterBehavior.InteractWithSlot), or steps the recipe
// (NextRecipe); a held right click on a slot works all of them at once (SuperInteraction).
public class SlotCrafterSlot : MachinePart, IInteractable
{
    public int slotIndex = -1;

    SlotCrafterBehavior Crafter => owner.GetComponent<SlotCrafterBehavior>();

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Next recipe";
        actionEnabled = true;
        errorMessage = "";
        var recipe = SlotCrafterBehavior.GetCurrentRecipe(Crafter.propHandle);
        if (slotIndex < 0 || recipe == null) return;

        Prop* prop = Crafter.propHandle.p;
        if (prop->data.slotCrafter.getOutput(slotIndex))
        {
            text = $"Take {InventoryItemPrototypes.instance[recipe.outputId].name} x{recipe.outputAmount}";
            return;
        }
        if (prop->data.slotCrafter.getInput(slotIndex))
        {
            text = "Take back ingredients";
            return;
        }
        text = "Insert ingredients";
        foreach (var input in recipe.inputs ?? new (InventoryItemPrototypeId, int)[0])
        {
            if (PiperMain.p.game.world.data.inventory.getCount(input.id) < input.amount)
            {
                actionEnabled = false;
                errorMessage = $"Need {input.amount}x {InventoryItemPrototypes.instance[input.id].name}";
            }
        }
    }

    public void Interact(InteractionMode interactionMode)
    {
        if (slotIndex < 0) Crafter.NextRecipe();
        else Crafter.InteractWithSlot(slotIndex);
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        GetPrimaryVerb(out _, out bool actionEnabled, out _);
        return actionEnabled && slotIndex < Crafter.propHandle.p->data.slotCrafter.slotCount;
    }

    public float secondaryInteractionTime() => slotIndex < 0 ? 0f : 0.5f;

    public string GetSecondaryVerb() => "All slots";

    public void InteractSecondary(InteractionMode interactionMode) => Crafter.SuperInteraction();

    public GameObject GetGameObject() => gameObject;
}
