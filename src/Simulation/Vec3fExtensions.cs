/*
 * Lets a Vector3 become a Vec3f by calling .V3(), like Vec3f.V3() in reverse.
 */
using UnityEngine;

public static class Vec3fExtensions {
    public static Vec3f V3(this Vector3 v) => new Vec3f(v.x, v.y, v.z);
}
