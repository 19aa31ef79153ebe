using UnityEngine;

// Axis-aligned bounds of a prop in its own space.
public struct PropBounds {
    public float xMin, xMax, yMin, yMax, zMin, zMax;

    // empty: the first expand() sets it to that point
    public static PropBounds initial() => new PropBounds {
        xMin = float.PositiveInfinity, yMin = float.PositiveInfinity, zMin = float.PositiveInfinity,
        xMax = float.NegativeInfinity, yMax = float.NegativeInfinity, zMax = float.NegativeInfinity,
    };

    public void expand(Vector3 p) {
        xMin = Mathf.Min(xMin, p.x); xMax = Mathf.Max(xMax, p.x);
        yMin = Mathf.Min(yMin, p.y); yMax = Mathf.Max(yMax, p.y);
        zMin = Mathf.Min(zMin, p.z); zMax = Mathf.Max(zMax, p.z);
    }
}
