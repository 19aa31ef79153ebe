/*
 * Keeps a machine's input slot display in step with a stored item count, and turns a player
 * interaction into a queued insert request. resetVisualization builds a lookup of step indicators
 * from numerically named child objects. SetSlotMaxSize then picks one of them as the active amount
 * indicator, and SetAmount drives it. GetPrimaryVerb reads the owning prop's native data to work
 * out how much Obtainium could be inserted.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Math = System.Math;

public class StackInputSlot : MachinePart, IInteractable {
    public BaseIndicator hasItemIndicator;
    public BaseStepIndicator itemAmountIndicator;
    /// <summary>
    /// Keyed by the integer parsed from each child's name; filled only in resetVisualization, so it
    /// is empty or null until that runs.
    /// </summary>
    private Dictionary<int, BaseStepIndicator> stackIndicators;

    public int amount;
    public int maxAmount;

    // -----

    public override void resetVisualization() {
        base.resetVisualization();

        // Collect stack indicator states

        this.stackIndicators = new Dictionary<int, BaseStepIndicator>();

        for (int i = 0; i < transform.childCount; i++) {
            Transform t = transform.GetChild(i);
            // Every child must be named with an integer: int.Parse throws on any other name, and
            // Add throws if two children share a number.
            int key = int.Parse(t.gameObject.name);
            this.stackIndicators.Add(key, t.GetComponent<BaseStepIndicator>());
        }
    }

    public void SetAmount(int newAmount) {
        // Clamps only from above, so negative input is stored unchanged.
        this.amount = Math.Min(newAmount, maxAmount);

        if(hasItemIndicator != null) {
            hasItemIndicator.SetState(this.amount > 0);
        }

        // Unlike hasItemIndicator, this is not null-checked, so SetSlotMaxSize must have assigned
        // it first.
        this.itemAmountIndicator.SetState(this.amount);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        PropBehaviour prop = owner.GetComponent<PropBehaviour>();
        unsafe {
            Prop* propPtr = prop.propHandle.p;
            PropPrototypeId propType = propPtr->prototypeId;
            int maxInput = 0;
            int inputCount = 0;
            // Only vending machines carry itemMaker data here; any other prop type reaches the
            // assert, and both counts stay 0.
            if (propType == PropPrototypeId.VendingMachine) {
                maxInput = propPtr->data.itemMaker.maxInput;
                inputCount = propPtr->data.itemMaker.inputCount;
            } else {
                SUtil.ReleaseAssert(false, "");
            }
            int refundAmount = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium); 
            // Free space capped by what the player holds, e.g. maxInput 10, inputCount 7 and 5
            // Obtainium give min(3, 5) = 3.
            int insertAmount = Math.Min(maxInput - inputCount, refundAmount);
            if (insertAmount == 0) {
                text = "Insert " + InventoryItemPrototypes.instance[InventoryItemPrototypeId.Obtainium].name;
                actionEnabled = false;
                errorMessage = "";
            } else {
                text = $"Insert {InventoryItemPrototypes.instance[InventoryItemPrototypeId.Obtainium].name} x{insertAmount}";
                actionEnabled = true;
                errorMessage = "";
            }
        }
    }

    public void Interact(InteractionMode interactionMode) {
        Debug.Log("Interacted with StackInput");
        PropBehaviour prop = owner.GetComponent<PropBehaviour>();
        // The request names only the prop; how much to insert is not sent from here.
        PiperMain.p.game.inputActionManager.add(new InsertMakerInputData() {
            prop = new PropNetworkIdentifier(prop)
        });
    }

    public void SetSlotMaxSize(int newMax) {
        maxAmount = newMax;

        // Set active item amount indicator
        foreach (var pair in this.stackIndicators) {
            pair.Value.gameObject.SetActive(false);
        }
        BaseStepIndicator newIndicator = null;
        for (int i = newMax; i > 0; i--) {
            // Because i starts at newMax and only falls, i >= newMax holds only on the first pass,
            // so only the indicator keyed exactly newMax can be picked.
            if (this.stackIndicators.ContainsKey(i) && i >= newMax) {
                newIndicator = this.stackIndicators[i];
            }
        }
        if (newIndicator == null) {
            // Falls back to the final entry enumerated; Last() throws if the dictionary is empty.
            newIndicator = this.stackIndicators.Last().Value;
        }
        this.itemAmountIndicator = newIndicator;
        this.itemAmountIndicator.gameObject.SetActive(true);
        
        // Redraws the new indicator with the current amount, since it may have been showing a
        // stale value.
        this.itemAmountIndicator.SetState(amount);
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return true;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }
}
