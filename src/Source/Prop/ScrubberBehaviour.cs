/*
 * Refundable, movable scrubber prop that also reports where its link target sits in the prototype
 * prefab.
 */
using UnityEngine;

public class ScrubberBehaviour : PropBehaviour, IAmMovable
{
    public Transform linkTarget;

    public override bool IsRefundable => true;

    public ScrubberBehaviour() : base(PropPrototypeId.Scrubber)
    {
    }

    public static Vector3 prefabTargetOffset()
    {
        // The prototype prefab must be a ScrubberBehaviour; its link target is expressed in the
        // prefab root's local space, so no placed instance is needed.
        var prefabSrubber = (ScrubberBehaviour)PropPrototypes.instance[PropPrototypeId.Scrubber].prefab;
        return prefabSrubber.transform.InverseTransformPoint(prefabSrubber.linkTarget.position);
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
