/*
 * Marks the aether area fluid socket as refundable and exposes its handle and game object for
 * moving through IAmMovable.
 */
using UnityEngine;

public class AreaFluidSocketAetherBehaviour : PropBehaviour, IAmMovable
{
    public AreaFluidSocketAetherBehaviour() : base(PropPrototypeId.AreaFluidSocketAether)
    {
    }

    public override bool IsRefundable => true;

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
