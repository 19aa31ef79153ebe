using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

// Pure helpers that own the transform layout of the connector rack props:
// ConnectorRackNormal and ConnectorRackSmall.
//
// A rack runs from its near end (the prop position) to its far end, and its
// active connectors are spread evenly along the bar between the two.
//
// Applying a layout only moves the visual nodes.
public static class ConnectorRacks
{
    public static bool isRack(PropPrototypeId id)
    {
        return id == PropPrototypeId.ConnectorRackNormal
            || id == PropPrototypeId.ConnectorRackSmall;
    }

    public static PipeType pipeType(PropPrototypeId id)
    {
        return id == PropPrototypeId.ConnectorRackSmall ? PipeType.Small : PipeType.Normal;
    }

    // Radius of the rack's own pipe type.
    public static float pipeRadius(PropPrototypeId id)
    {
        return Constants.pipeTypeRadii[pipeType(id)];
    }

    // Pipe centers are lifted this far above the bar so the cylinders clear it.
    public static float connectorHeight(PropPrototypeId id)
    {
        return pipeRadius(id) + Constants.connectorRackHeightOffset;
    }

    // The far end node faces the opposite way to the near end.
    public static Quaternion farRotation(Quaternion nearRotation)
    {
        return nearRotation * Quaternion.Euler(0f, 180f, 0f);
    }

    // How many pipes of the rack's own pipe type fit side by side
    // along a bar of this length.
    public static int maxCountForLength(PropPrototypeId id, float length)
    {
        // Each pipe takes up one diameter of the bar. The small epsilon stops float error from
        // flooring an exact fit down by one. A length of 1.0 with radius 0.25 gives 2.
        return Mathf.FloorToInt(length / pipeRadius(id) / 2f + 0.0001f);
    }

    // How many connectors a rack can actually present, always a whole number:
    // the requested count, bounded by the connector node slots the model has and
    // by how many fit in its length.
    public static int effectiveCount(PropPrototypeId id, int requested, float length)
    {
        // With requested 5 and room for 3, the result is 3, provided the slot limit allows 3.
        int fit = Mathf.Min(maxCountForLength(id, length), Constants.connectorRackMaxConnectors);
        return Mathf.Min(requested, fit);
    }

    // Rotation placing the rack's forward along (far - near), with up along the
    // given normal. Falls back to any direction that keeps the normal when the
    // rack is degenerate (zero length, or along the normal).
    public static Quaternion rotationFor(Vector3 near, Vector3 far, Vector3 normal)
    {
        Vector3 along = Vector3.ProjectOnPlane(far - near, normal);
        if (along.sqrMagnitude < 1e-6f)
        {
            along = Vector3.Cross(normal, Vector3.right);
        }
        return Quaternion.LookRotation(along.normalized, normal);
    }

    // World position of connector `index` of `count` along the rack.
    public static Vector3 connectorPosition(Vector3 near, Quaternion rotation, Vector3 far,
        int count, int index, float height)
    {
        // Connectors sit at the centers of count equal slots. For count 4, t is 0.125, 0.375,
        // 0.625 and 0.875. Max(1, count) avoids a division by zero.
        Vector3 atBar = Vector3.Lerp(near, far, (index + 0.5f) / Mathf.Max(1, count));
        // The lift follows the rack's up axis, which is the normal given to rotationFor.
        return atBar + rotation * Vector3.up * height;
    }

    // Same, from a Prop node.
    public static unsafe Vector3 connectorPosition(Prop* rack, int index)
    {
        // Uses activeCount, so positions match the ones applyLayout produces for the same count.
        return connectorPosition(
            rack->position,
            Quaternion.Euler(rack->eulerRotation),
            rack->data.connectorRack.farPos,
            (int)rack->data.connectorRack.activeCount,
            index,
            connectorHeight(rack->prototypeId));
    }

    // Whether connector `index` is one of the rack's active connectors.
    public static unsafe bool isActive(Prop* rack, int index)
    {
        return index < rack->data.connectorRack.activeCount;
    }

    // Moves a model's visual nodes to a rack layout: the bar from `near` to
    // `far`, the end node over the far end, and the connector nodes spread evenly
    // between them. Connectors past `count` are hidden.
    public static void applyLayout(
        PropPrototypeId id,
        Transform bar,
        Transform end,
        IList<Transform> connectorNodes,
        Vector3 near,
        Quaternion rotation,
        Vector3 far,
        int count)
    {
        float length = Vector3.Distance(near, far);

        if (bar != null)
        {
            bar.SetPositionAndRotation(near, rotation);
            Vector3 scale = bar.localScale;
            // The bar is stretched along local z to the rack length. The floor of 0.0001 keeps the
            // scale non-zero when near equals far.
            bar.localScale = new Vector3(scale.x, scale.y, Mathf.Max(0.0001f, length));
        }

        if (end != null)
        {
            end.SetPositionAndRotation(far, farRotation(rotation));
        }

        float height = connectorHeight(id);
        for (int i = 0; i < connectorNodes.Count; i++)
        {
            Transform node = connectorNodes[i];
            if (node == null)
            {
                continue;
            }

            bool active = i < count;
            // Hidden nodes keep their last position.
            node.gameObject.SetActive(active);
            if (active)
            {
                node.position = connectorPosition(near, rotation, far, count, i, height);
            }
        }
    }

    // The node positions of a rack laid out between two points, without needing
    // it placed in the world.
    public static List<Vector3> connectorPositions(PropPrototypeId id, Vector3 near,
        Quaternion rotation, Vector3 far, int count)
    {
        // Uses the same spacing as applyLayout but leaves every transform untouched.
        var positions = new List<Vector3>(count);
        float height = connectorHeight(id);
        for (int i = 0; i < count; i++)
        {
            positions.Add(connectorPosition(near, rotation, far, count, i, height));
        }
        return positions;
    }
}
