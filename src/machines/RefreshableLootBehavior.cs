/*
 * Shows a loot container's state. An open indicator mirrors one upgrade bit of the prop, and a
 * three-state ready indicator reflects how many of its slots are collected. Reset snaps the open
 * indicator and initialises the ready one. Update refreshes both, but only on one tick in twelve
 * for each object.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class RefreshableLootBehavior : PropBehaviour
{
    public UpgradeToggle openToggle;
    public BaseIndicator openIndicator;
    public BaseStep readyIndicator;
    /// <summary>
    /// FormerlySerializedAs lets data serialized under the listed names load into these fields.
    /// </summary>
    [FormerlySerializedAs("itemGiven")] public InventoryItemPrototypeId editorOnly_itemGiven = InventoryItemPrototypeId.Obtainium;
    [FormerlySerializedAs("maxAmount")] public int editorOnly_maxAmount = 1;
    [FormerlySerializedAs("amountPerPull")] public int editorOnly_amountPerPull = 1;
    public ResearchId editorOnly_requiredId = ResearchId.Base;
    
    public RefreshableLootBehavior(PropPrototypeId id) : base(id) { }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        if(openToggle != null && openIndicator != null) {
            Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId);
            if(prop != null) {
                openIndicator.SetState(prop->getUpgraded(openToggle.upgradeIndex), true);
            }
        }
        if(readyIndicator == null) {
            return;
        }
        readyIndicator.Init();
    }

    public override unsafe void Update() {

        // Stagger status indicator updates across frames so that
        // not all refreshables on screen update in the same frame.
        const ulong StatusUpdatePeriod = 12;
        // For example, an entity id of 30 gives 30 % 12 = 6, so this object refreshes only on
        // ticks 6, 18, 30 and so on.
        if(EntityId.ToULong(base.gameObject.GetEntityId()) % StatusUpdatePeriod != PiperMain.p.game.world.data.currentTick % StatusUpdatePeriod) {
            return;
        }
        Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId);
        if(prop == null) {
            return;
        }

        int total = 0;
        for(int i=0;i< prop->data.refreshable.maxAmount;i++) {
            if(prop->data.refreshable.getCollected(i)) {
                total++;
            }
        }
        

        if(openToggle != null && openIndicator != null) {
            openIndicator.SetState(prop->getUpgraded(openToggle.upgradeIndex), false);
        }

        updateStatusIndicator();
    }

    private unsafe void updateStatusIndicator() {
        if(readyIndicator == null) {
            return;
        }
        Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId);
        if(prop == null) {
            return;
        }

        int total = 0;
        // Counts the collected flags that are set across the first maxAmount slots.
        for(int i=0;i< prop->data.refreshable.maxAmount;i++) {
            if(prop->data.refreshable.getCollected(i)) {
                total++;
            }
        }
        
        // Full is checked before empty, so a maxAmount of 0 shows state 2; with 1 of 3 slots
        // collected, the state is 1.
        bool isFull = total == prop->data.refreshable.maxAmount;
        bool isEmpty = total == 0;

        if(isFull) {
            readyIndicator.SetState(2);
        } else if(isEmpty) {
            readyIndicator.SetState(0);
        } else {
            readyIndicator.SetState(1);
        }
    }
}
