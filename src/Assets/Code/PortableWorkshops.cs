using System.Collections.Generic;
using UnityEngine;

public static class PortableWorkshops
{
    public const int MinSlotCount = 2;

    public static bool isPortableWorkshop(PropPrototypeId id)
    {
        return id == PropPrototypeId.PortableWorkshop;
    }

    /// <summary>
    /// Slot count for a bar length: one slot per step of length, floored; 0 when the bar cannot hold MinSlotCount slots.
    /// </summary>
    public static int slotCount(float length)
    {
        float step = 0.75f;
        // The 0.0001 absorbs float error just under a whole step. For example, (length + gap) =
        // 2.3 gives 3.07, so 3 slots. A value of 1.4 gives 1, which is below MinSlotCount, so 0.
        int count = Mathf.FloorToInt((length + Constants.portableWorkshopSlotGap) / step + 0.0001f);
        return count < MinSlotCount ? 0 : count;
    }

    unsafe public static int slotCount(Prop* prop)
    {
        return slotCount(Vector3.Distance(prop->position, prop->data.portableWorkshop.farPos));
    }

    /// <summary>
    /// Slot i center, equal divisions over the near->far span.
    /// </summary>
    public static Vector3 slotPosition(Vector3 near, Vector3 far, int count, int slot)
    {
        // Slot centres sit at (i + 0.5) / count. With count 4 that is 0.125, 0.375, 0.625 and
        // 0.875. Max(1, count) avoids dividing by 0.
        return Vector3.Lerp(near, far, (slot + 0.5f) / Mathf.Max(1, count));
    }

    /// <summary>
    /// Slot orientation: upright, facing the bar's up direction projected onto the horizontal plane (its right direction when up is vertical).
    /// </summary>
    public static Quaternion slotRotation(Quaternion barRotation)
    {
        Vector3 rampDir = Vector3.ProjectOnPlane(barRotation * Vector3.up, Vector3.up);
        // When up is near vertical, its projection vanishes and right is used instead. Up and
        // right are perpendicular, so they cannot both be vertical.
        if (rampDir.sqrMagnitude < 0.0001f)
            rampDir = Vector3.ProjectOnPlane(barRotation * Vector3.right, Vector3.up);
        return Quaternion.LookRotation(rampDir.normalized, Vector3.up);
    }

    /// <summary>
    /// The buildable at (index + trigger - 1), wrapped to count.
    /// </summary>
    public static PropPrototypeId buildableAt(IList<PropPrototypeId> buildable, int index, int trigger)
    {
        // Returns None for a null or empty list.
        if (buildable == null || buildable.Count == 0) return PropPrototypeId.None;
        int count = buildable.Count;
        // long avoids overflow in index + trigger - 1. C# % keeps the dividend's sign, so
        // negatives are wrapped below. For example, index 0, trigger 0, count 5 gives -1, then 4.
        int i = (int)(((long)index + trigger - 1) % count);
        return buildable[i < 0 ? i + count : i];
    }

    /// <summary>
    /// Bar + slot layout: bar placed at near with the given rotation and stretched along its z to far, slot i at slotPosition lifted along the rotation's up, orientation = slotRotation. Slots at or above count are hidden.
    /// </summary>
    public static void applyLayout(Transform bar, IList<Transform> slots, Vector3 near, Quaternion rotation,
        Vector3 far, int count)
    {
        if (bar != null)
        {
            bar.SetPositionAndRotation(near, rotation);
            Vector3 localScale = bar.localScale;
            bar.localScale = new Vector3(localScale.x, localScale.y,
                Mathf.Max(0.0001f, Vector3.Distance(near, far)));
        }
        Quaternion slotRot = slotRotation(rotation);
        // The lift follows the bar's up, so slots on a tilted bar rise perpendicular to it.
        Vector3 lift = rotation * Vector3.up * Constants.portableWorkshopSlotSurfaceOffset;
        for (int i = 0; i < slots.Count; ++i)
        {
            Transform slotObject = slots[i];
            // Null entries in slots are skipped.
            if (slotObject == null) continue;
            bool materialized = i < count;
            slotObject.gameObject.SetActive(materialized);
            // Hidden slots keep their previous pose.
            if (materialized)
                slotObject.SetPositionAndRotation(slotPosition(near, far, count, i) + lift, slotRot);
        }
    }
}
