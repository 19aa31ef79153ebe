/*
 * Tank drainer prop that reuses SlotCrafterBehavior, is refundable, and exposes its handle and
 * game object so IAmMovable code can move it.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;


public class TankDrainerBehavior : SlotCrafterBehavior, IAmMovable
{
    public TankDrainerBehavior() : base(PropPrototypeId.TankDrainer) { }

    public PropHandle GetHandle() => propHandle;

    public GameObject GetGameObject() => gameObject;

    public override bool IsRefundable => true;
}
