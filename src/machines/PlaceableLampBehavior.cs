/*
 * A movable lamp that switches its child Light on at every reset. It can be disintegrated at any
 * time at no cost by queuing a disintegrate input action for this prop.
 */
using UnityEngine;

public class PlaceableLampBehavior : PropBehaviour, IAmMovable, IDisintegrate
{
    public PlaceableLampBehavior() : base(PropPrototypeId.PlaceableLamp) { }
    
    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        // Only the first Light found under the lamp is turned on.
        GetComponentInChildren<Light>().enabled = true;
    }

    public void Disintegrate(InteractionMode interactionMode) {
        PiperMain.p.game.inputActionManager.add(new DisintegrateData() {
            prop = new PropNetworkIdentifier(this)
        });
    }
    public bool CanBeDisintegrated(InteractionMode interactionMode) {
        return true;
    }
    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode) {
        return InventoryItemPrototypeId.None;
    }
    public GameObject GetGameObject() {
        return gameObject;
    }

}
