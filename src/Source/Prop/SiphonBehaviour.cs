/*
 * Refundable siphon prop that implements IAmMovable by returning its prop handle and game object.
 */
using UnityEngine;

public class SiphonBehaviour : PropBehaviour, IAmMovable
{
    public override bool IsRefundable => true;

    public SiphonBehaviour() : base(PropPrototypeId.Siphon)
    {
    }

    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
