// Stands in for UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider:
// settings plus their world-space shape for the plain-geometry queries in Physics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        // every collider made; Physics walks it, dropping the destroyed ones
        internal static readonly List<Collider> all = new List<Collider>();

        public Collider() { all.Add(this); }

        public bool enabled = true;
        public bool isTrigger;

        public Bounds bounds => TryShape(out Shape s) ? s.Bounds() : new Bounds(transform.position, Vector3.zero);

        internal bool TryShape(out Shape s) => TryShape(transform.position, transform.rotation, out s);

        // The shape in world space with the transform at position/rotation (its scale as is).
        internal virtual bool TryShape(Vector3 position, Quaternion rotation, out Shape s)
        {
            s = default;
            return false;
        }

        internal static Vector3 Place(Vector3 position, Quaternion rotation, Vector3 scale, Vector3 local) =>
            position + rotation * Vector3.Scale(local, scale);

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Shape s)
        {
            Vector3 scale = transform.lossyScale;
            s = Shape.Box(Place(position, rotation, scale, center), rotation, Vector3.Scale(size, scale) * 0.5f);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Shape s)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 c = Place(position, rotation, scale, center);
            s = Shape.Round(c, c, radius * MaxAbs(scale.x, MaxAbs(scale.y, scale.z)));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Shape s)
        {
            Vector3 scale = transform.lossyScale;
            int d = Mathf.Clamp(direction, 0, 2);
            float r = radius * MaxAbs(scale[(d + 1) % 3], scale[(d + 2) % 3]);
            float half = Math.Max(height * Math.Abs(scale[d]) * 0.5f - r, 0f);
            Vector3 axis = Vector3.zero;
            axis[d] = 1f;
            Vector3 c = Place(position, rotation, scale, center), e = rotation * axis * half;
            s = Shape.Round(c - e, c + e, r);
            return true;
        }
    }

    // A mesh collider is taken as its mesh's bounding box.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        /// <summary>
        /// convex changes nothing here; Unity collides with the mesh's triangles, or with their
        /// convex hull when it is set.
        /// </summary>
        public bool convex;

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Shape s)
        {
            s = default;
            if (sharedMesh == null) return false;
            Vector3 scale = transform.lossyScale;
            Bounds b = sharedMesh.bounds;
            s = Shape.Box(Place(position, rotation, scale, b.center), rotation, Vector3.Scale(b.size, scale) * 0.5f);
            return true;
        }
    }
}
