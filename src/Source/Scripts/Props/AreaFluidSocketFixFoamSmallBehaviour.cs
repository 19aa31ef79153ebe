/*
 * Marks the small fix-foam area fluid socket as refundable and exposes its handle and game object
 * for moving through IAmMovable.
 */
using UnityEngine;

public class AreaFluidSocketFixFoamSmallBehaviour : PropBehaviour, IAmMovable
{
    public AreaFluidSocketFixFoamSmallBehaviour() : base(PropPrototypeId.AreaFluidSocketFixFoamSmall)
    {
    }

    public override bool IsRefundable => true;

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
