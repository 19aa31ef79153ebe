/*
 * Tests whether a world-space point lies inside a rotated box, and derives a BoxCollider's world
 * center, half extents and Euler rotation in the form Contains takes.
 */
using UnityEngine;

public static class OrientedBox
{
    public static bool Contains(Vector3 point, Vector3 center, Vector3 halfExtents, Vector3 eulerRotation)
    {
        Quaternion rotation = Quaternion.Euler(eulerRotation);
        // Undoing the rotation about the center puts the point in the box's own axes, so each axis
        // is checked against its half extent with the faces counted as inside.
        Vector3 pointInBox = Quaternion.Inverse(rotation) * (point - center);
        return Mathf.Abs(pointInBox.x) <= halfExtents.x
            && Mathf.Abs(pointInBox.y) <= halfExtents.y
            && Mathf.Abs(pointInBox.z) <= halfExtents.z;
    }

    public static void FromCollider(BoxCollider box, out Vector3 center, out Vector3 halfExtents, out Vector3 eulerRotation)
    {
        Transform boxTransform = box.transform;
        Vector3 lossyScale = boxTransform.lossyScale;
        center = boxTransform.TransformPoint(box.center);
        // Abs keeps extents positive under mirrored scale, e.g. size 2 with scale -3 gives half
        // extent 3.
        halfExtents = new Vector3(
            Mathf.Abs(box.size.x * lossyScale.x),
            Mathf.Abs(box.size.y * lossyScale.y),
            Mathf.Abs(box.size.z * lossyScale.z)) * 0.5f;
        eulerRotation = boxTransform.eulerAngles;
    }
}
