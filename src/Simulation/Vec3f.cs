/*
 * Three-float vector stored in simulation structs in place of Unity's Vector3, with implicit
 * conversions both ways, basic arithmetic and equality. An operator that mixes the two types
 * returns a Vector3, so arithmetic with a Vector3 operand leaves Vec3f. Equality between two Vec3f
 * compares floats exactly.
 */
using System;
using UnityEngine;

// Plain float3 kept in the simulation's structs; converts to and from Vector3 both ways.
public struct Vec3f : IEquatable<Vec3f> {
    public float x, y, z;

    public Vec3f(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    /// <summary>
    /// Computed in single precision with MathF, without going through Vector3.
    /// </summary>
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 V3() => new Vector3(x, y, z);

    public static implicit operator Vector3(Vec3f v) => new Vector3(v.x, v.y, v.z);
    public static implicit operator Vec3f(Vector3 v) => new Vec3f(v.x, v.y, v.z);

    public static Vec3f operator +(Vec3f a, Vec3f b) => new Vec3f(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vec3f operator -(Vec3f a, Vec3f b) => new Vec3f(a.x - b.x, a.y - b.y, a.z - b.z);
    /// <summary>
    /// Only vector times scalar is defined; a scalar on the left does not compile.
    /// </summary>
    public static Vec3f operator *(Vec3f a, float s) => new Vec3f(a.x * s, a.y * s, a.z * s);
    // mixed forms, so that Vector3 and Vec3f operands don't make the operator ambiguous
    public static Vector3 operator +(Vector3 a, Vec3f b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    /// <summary>
    /// The result is a Vector3, so assigning it to a Vec3f field goes through the implicit
    /// conversion back.
    /// </summary>
    public static Vector3 operator +(Vec3f a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vec3f b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vec3f a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

    /// <summary>
    /// Exact per-component float comparison: two vectors that differ by rounding are unequal here,
    /// though Vector3 equality would accept them.
    /// </summary>
    public bool Equals(Vec3f o) => x == o.x && y == o.y && z == o.z;
    public override bool Equals(object o) => o is Vec3f v && Equals(v);
    /// <summary>
    /// Combines the same three fields that Equals compares, so Vec3f can key a dictionary or set.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public static bool operator ==(Vec3f a, Vec3f b) => a.Equals(b);
    public static bool operator !=(Vec3f a, Vec3f b) => !a.Equals(b);
    // against a Vector3, Vector3's (approximate) equality
    public static bool operator ==(Vec3f a, Vector3 b) => (Vector3)a == b;
    public static bool operator !=(Vec3f a, Vector3 b) => (Vector3)a != b;
    public static bool operator ==(Vector3 a, Vec3f b) => a == (Vector3)b;
    public static bool operator !=(Vector3 a, Vec3f b) => a != (Vector3)b;
    /// <summary>
    /// Interpolation formats the floats with the current culture.
    /// </summary>
    public override string ToString() => $"({x}, {y}, {z})";
}
