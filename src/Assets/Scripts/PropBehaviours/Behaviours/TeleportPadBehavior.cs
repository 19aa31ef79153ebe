/*
 * Computes where a teleport pad's target point sits in the world: the prefab's "TargetPoint" child
 * offset, rotated by the prop's Euler rotation and added to its position.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;

using Random = UnityEngine.Random;
using UnityEngine.UIElements;

public class TeleportPadBehavior : PropBehaviour
{
    public TeleportPadBehavior() : base(PropPrototypeId.TeleportPad) { }

    public static unsafe Vector3 getTargetPoint(Prop* prop)
    {
        var prefabTransform = PropPrototypes.instance[PropPrototypeId.TeleportPad].prefab.transform;
        var localTransform = Vector3.zero;
        // Scans the prefab, inactive children included, on every call; without a TargetPoint the
        // offset stays zero, so the prop's own position is returned.
        foreach (var transform in prefabTransform.GetComponentsInChildren<Transform>(true))
        {
            if (transform.name == "TargetPoint")
            {
                // The offset is taken relative to the prefab root, so the prefab's own placement
                // does not leak into the result.
                localTransform = prefabTransform.InverseTransformPoint(transform.position);
                break;
            }
        }

        return (Vector3)prop->position + Quaternion.Euler((Vector3)prop->eulerRotation) * localTransform;
    }
}
