// Stands in for UnityEngine.Physics: scene queries over every live, enabled collider by plain geometry.
// No simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        // Queries read the transforms as they are, so there is nothing to sync.
        public static void SyncTransforms() { }

        // Live colliders on active objects that the mask and trigger setting let through, with their shapes.
        internal static List<(Collider col, Shape shape)> Candidates(int layerMask, QueryTriggerInteraction q, Bounds? area = null)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var found = new List<(Collider, Shape)>();
            var all = Collider.all;
            for (int i = 0; i < all.Count; i++)
            {
                Collider c = all[i];
                if (c.destroyed) { all[i] = all[all.Count - 1]; all.RemoveAt(all.Count - 1); i--; continue; }
                if (!c.enabled || c.m_go == null || !c.m_go.Alive) continue;
                if (c.isTrigger && !triggers) continue;
                if (((1 << c.m_go.layer) & layerMask) == 0) continue;
                if (!c.TryShape(out Shape s)) continue;
                if (area.HasValue && !area.Value.Intersects(s.Bounds())) continue;
                found.Add((c, s));
            }
            return found;
        }

        // Every hit of a sphere of radius rad (0: a ray) cast from origin, nearest first. Shapes the cast starts in
        // are left out, unless startOverlaps: then they come at distance 0, point zero, normal against the cast.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float rad, float maxDistance, int layerMask,
            QueryTriggerInteraction q, bool startOverlaps)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-9f || maxDistance < 0f || float.IsNaN(maxDistance)) return hits;
            Vector3 d = direction / len;
            Bounds? area = null;
            if (!float.IsInfinity(maxDistance) && maxDistance < 1e6f)
            {
                var b = new Bounds(origin, Vector3.zero);
                b.Encapsulate(origin + d * maxDistance);
                b.Expand(2f * rad + 0.01f);
                area = b;
            }
            foreach (var (col, s) in Candidates(layerMask, q, area))
            {
                if (s.SignedDistance(origin) <= rad)
                {
                    if (startOverlaps) hits.Add(new RaycastHit { m_Collider = col, normal = -d });
                    continue;
                }
                if (s.Cast(origin, d, rad, out float t, out Vector3 point, out Vector3 normal) && t <= maxDistance)
                    hits.Add(new RaycastHit { m_Collider = col, point = point, normal = normal, distance = t });
            }
            // Hits are sorted nearest first here. Unity gives RaycastAll, RaycastNonAlloc and
            // SphereCastAll results in no defined order, so code that relies on this order holds
            // only in this stub.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        static List<Collider> Overlap(Shape query, int layerMask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            foreach (var (col, s) in Candidates(layerMask, q, query.Bounds()))
                if (Overlaps(query, s)) found.Add(col);
            return found;
        }

        // Touching counts as overlapping.
        static bool Overlaps(in Shape query, in Shape s)
        {
            if (query.box && s.box) return Shape.Penetration(query, s, out _, out _);
            return query.box ? query.GapTo(s, out _, out _) <= 0f : s.GapTo(query, out _, out _) <= 0f;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Round(position, position, radius), layerMask, queryTriggerInteraction).ToArray();

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = Overlap(Shape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction);
            int n = Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, n);
            return n;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Round(position, position, radius), layerMask, queryTriggerInteraction).Count > 0;

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction).Count > 0;

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (colliderA == null || colliderB == null) return false;
            if (!colliderA.TryShape(positionA, rotationA, out Shape a) || !colliderB.TryShape(positionB, rotationB, out Shape b)) return false;
            return Shape.Penetration(a, b, out direction, out distance);
        }
    }
}
