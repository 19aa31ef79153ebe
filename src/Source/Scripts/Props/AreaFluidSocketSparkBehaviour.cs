/*
 * Marks the spark area fluid socket as refundable and exposes its handle and game object for
 * moving through IAmMovable.
 */
using UnityEngine;

public class AreaFluidSocketSparkBehaviour : PropBehaviour, IAmMovable
{
    public AreaFluidSocketSparkBehaviour() : base(PropPrototypeId.AreaFluidSocketSpark)
    {
    }

    public override bool IsRefundable => true;

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
