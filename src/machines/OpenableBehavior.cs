/*
 * Keeps an open/closed indicator in step with one upgrade bit of the prop. It also lets the player
 * disintegrate the prop for a disintegrator charge by queuing a network input action. The
 * indicator snaps to the bit on reset and animates toward it on every Update; unless both the
 * toggle and the indicator are set, neither step does anything.
 */
using UnityEngine;

public class OpenableBehavior : PropBehaviour, IDisintegrate {

    public UpgradeToggle openToggle;
    public BaseIndicator openIndicator;

    public OpenableBehavior(PropPrototypeId id) : base(id) {}

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        if(openToggle == null || openIndicator == null) {
            return;
        }
        // When the lookup returns null the indicator is left as it was.
        Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId);
        if(prop == null) {
            return;
        }
        openIndicator.SetState(prop->getUpgraded(openToggle.upgradeIndex), instant:true);
    }

    public override unsafe void Update() {
        if(openToggle == null || openIndicator == null) {
            return;
        }
        Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId);
        if(prop == null) {
            return;
        }
        openIndicator.SetState(prop->getUpgraded(openToggle.upgradeIndex), instant:false);
    }

    public void Disintegrate(InteractionMode interactionMode) {
        // The request is queued through the input action manager rather than carried out here.
        PiperMain.p.game.inputActionManager.add(new DisintegrateData() {
            prop = new PropNetworkIdentifier(this)
        });
    }
    public bool CanBeDisintegrated(InteractionMode interactionMode) {
        // The check needs at least one DisintegratorCharge in the inventory, which matches the
        // cost GetCost reports.
        return PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge) > 0;
    }
    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode) {
        return InventoryItemPrototypeId.DisintegratorCharge;
    }
    public GameObject GetGameObject() {
        return gameObject;
    }

}
