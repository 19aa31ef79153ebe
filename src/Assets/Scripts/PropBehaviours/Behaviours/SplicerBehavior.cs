/*
 * Splicer prop that reuses SlotCrafterBehavior, marks itself refundable, and exposes its handle
 * and game object so IAmMovable code can move it.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;


public class SplicerBehavior : SlotCrafterBehavior, IAmMovable
{
    public SplicerBehavior() : base(PropPrototypeId.Splicer) { }

    public PropHandle GetHandle() => propHandle;

    public GameObject GetGameObject() => gameObject;

    public override bool IsRefundable => true;
}
