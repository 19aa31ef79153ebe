/*
 * Like the stacked output slot, but the display is a continuous fill level instead of a stack
 * count. Collecting also plays a particle burst sized to the amount taken. As in the other output
 * slot, SetAmount clamps to maxAmount and toggles the collider. Interact queues a collect request
 * and then resets the count to zero.
 */
using UnityEngine;
using Math = System.Math;

public class StackOutputSlotContinuous : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseContinuousIndicator itemAmountContinuousIndicator;

    public InventoryItemPrototypeId containedItem;
    public ParticleSystem collectedSystem;
    public int amount;
    public int maxAmount;

    public void SetAmount(int newAmount)
    {
        this.amount = Math.Min(newAmount, maxAmount);

        if (hasItemIndicator != null)
        {
            hasItemIndicator.SetState(this.amount > 0);
        }
        if (itemAmountContinuousIndicator != null)
        {
            // Shows the fill as a fraction, e.g. amount 3 with maxAmount 12 gives 0.25. Float
            // division does not throw, so a maxAmount of 0 yields NaN or infinity here.
            itemAmountContinuousIndicator.SetState(((float)this.amount) / ((float)this.maxAmount));
        }

        this.GetComponent<Collider>().enabled = this.amount > 0;
    }

    public bool IsFull()
    {
        return amount == maxAmount;
    }

    public void ClearToInventory()
    {
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        InventoryItemPrototype item = InventoryItemPrototypes.instance[containedItem];
        text = $"Take {item.name} x{this.amount}";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // Alert the planet to take these items
        PiperMain.p.game.inputActionManager.add(new CollectMakerOutputData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>())
        });

        // The tooltip is cleared because this slot is about to become empty and non-interactable.
        FindAnyObjectByType<GameHud>().ClearTooltip();
        if(this.collectedSystem != null)
        {
            var emission = this.collectedSystem.emission;

            // Emits 10 particles per collected item. This must run before SetAmount(0), which
            // zeroes the amount the burst size is read from.
            emission.SetBurst(0, new ParticleSystem.Burst(0, (float)(10 * (this.amount))));

            this.collectedSystem.Play();
        }
        this.SetAmount(0);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return amount > 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override void resetVisualization()
    {
        base.resetVisualization();

    }
}
