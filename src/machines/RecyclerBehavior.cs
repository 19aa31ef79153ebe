/*
 * Refundable slot crafter for the recycler that exposes its handle and GameObject for moving.
 */
using UnityEngine;

public class RecyclerBehavior : SlotCrafterBehavior, IAmMovable {

    public override bool IsRefundable => true;

    public RecyclerBehavior() : base(PropPrototypeId.Recycler) {}
    public PropHandle GetHandle() => propHandle;
    public GameObject GetGameObject() => gameObject;
}
