// Stands in for UnityEngine.CharacterController and CollisionFlags: an upright capsule that Move sweeps
// through the colliders by plain geometry (collide and slide, steps, slope limit), then sends OnTriggerEnter.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        const float Gap = 0.01f; // the distance kept from what the capsule touches

        static readonly ConditionalWeakTable<CharacterController, HashSet<Collider>> touching =
            new ConditionalWeakTable<CharacterController, HashSet<Collider>>();

        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        /// <summary>
        /// skinWidth is kept but never read here: contacts keep the fixed Gap distance instead,
        /// whereas Unity holds the capsule skinWidth away from what it touches.
        /// </summary>
        public float skinWidth = 0.08f;
        public float minMoveDistance = 0.001f;
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        public bool isGrounded => (collisionFlags & CollisionFlags.Below) != 0;

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Shape s)
        {
            s = Capsule(position);
            return true;
        }

        // Always upright, whatever the rotation.
        Shape Capsule(Vector3 position)
        {
            Vector3 scale = transform.lossyScale;
            float r = radius * MaxAbs(scale.x, scale.z);
            float half = Math.Max(height * Math.Abs(scale.y) * 0.5f - r, 0f);
            Vector3 c = position + Vector3.Scale(center, scale);
            return Shape.Round(c - Vector3.up * half, c + Vector3.up * half, r);
        }

        /// <summary>
        /// Unlike Unity, Move sends no OnControllerColliderHit for what it runs into; only trigger
        /// entries are reported, through SendTriggers.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            collisionFlags = CollisionFlags.None;
            // A disabled controller returns None here without a message; Unity logs an error for a
            // Move called on an inactive controller.
            if (!enabled || m_go == null || !m_go.Alive) return collisionFlags;
            Vector3 start = transform.position, pos = start;
            var area = Capsule(pos).Bounds();
            area.Encapsulate(Capsule(pos + motion).Bounds());
            area.Expand(2f * (stepOffset + Gap + 0.1f));
            var blockers = new List<Shape>();
            foreach (var (col, s) in Physics.Candidates(Physics.AllLayers, QueryTriggerInteraction.Ignore, area))
                if (!col.transform.IsChildOf(transform)) blockers.Add(s); // not itself, nor its own parts

            // push out of anything the capsule is already in
            for (int k = 0; k < 4; k++)
            {
                bool moved = false;
                foreach (Shape s in blockers)
                    if (Shape.Penetration(Capsule(pos), s, out Vector3 dir, out float depth))
                    {
                        pos += dir * (depth + Gap * 0.5f);
                        moved = true;
                    }
                if (!moved) break;
            }

            if (motion.magnitude >= minMoveDistance)
            {
                Vector3 horizontal = new Vector3(motion.x, 0f, motion.z);
                pos = Slide(pos, horizontal, blockers, true);
                pos = Slide(pos, new Vector3(0f, motion.y, 0f), blockers, false);
            }

            transform.position = pos;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (pos - start) / dt : Vector3.zero;
            SendTriggers();
            return collisionFlags;
        }

        // Moves along motion, sliding along what it meets; may step up onto low ledges.
        Vector3 Slide(Vector3 pos, Vector3 motion, List<Shape> blockers, bool mayStep)
        {
            float minGroundY = MathF.Cos(slopeLimit * Mathf.Deg2Rad);
            for (int iter = 0; iter < 4 && motion.sqrMagnitude > 1e-10f; iter++)
            {
                if (!Sweep(pos, motion, blockers, out float frac, out Vector3 n, out Vector3 contact))
                    return pos + motion;
                pos += motion * frac;
                motion *= 1f - frac;
                Shape cap = Capsule(pos);
                float low = Math.Min(cap.p0.y, cap.p1.y), high = Math.Max(cap.p0.y, cap.p1.y);
                if (contact.y <= low && n.y >= minGroundY)
                {
                    collisionFlags |= CollisionFlags.Below;
                    if (!mayStep) return pos; // standing: no sliding down walkable ground
                }
                else if (contact.y >= high && n.y < 0f) collisionFlags |= CollisionFlags.Above;
                else
                {
                    if (mayStep && contact.y - (low - cap.r) <= stepOffset && TryStep(ref pos, motion, blockers, minGroundY))
                        return pos;
                    collisionFlags |= contact.y <= low ? CollisionFlags.Below : CollisionFlags.Sides;
                    if (mayStep) n = Flat(n); // no walking up walls or slopes too steep to stand on
                }
                float into = Vector3.Dot(motion, n);
                if (into < 0f) motion -= n * into;
            }
            return pos;
        }

        static Vector3 Flat(Vector3 n)
        {
            var f = new Vector3(n.x, 0f, n.z);
            return f.sqrMagnitude > 1e-8f ? f.normalized : n;
        }

        // Up by stepOffset, across, back down: kept if it lands on walkable ground.
        bool TryStep(ref Vector3 pos, Vector3 motion, List<Shape> blockers, float minGroundY)
        {
            Vector3 up = Vector3.up * stepOffset, p = pos;
            if (Sweep(p, up, blockers, out float f, out _, out _)) up *= f;
            p += up;
            if (Sweep(p, motion, blockers, out f, out _, out _)) return false;
            p += motion;
            if (!Sweep(p, -up - Vector3.up * Gap, blockers, out f, out Vector3 n, out _) || n.y < minGroundY) return false;
            pos = p + (-up - Vector3.up * Gap) * f;
            collisionFlags |= CollisionFlags.Below;
            return true;
        }

        // The first contact of the capsule moved from pos along motion, as a fraction of it.
        bool Sweep(Vector3 pos, Vector3 motion, List<Shape> blockers, out float frac, out Vector3 normal, out Vector3 contact)
        {
            frac = float.MaxValue;
            normal = contact = Vector3.zero;
            float len = motion.magnitude;
            if (len < 1e-7f) return false;
            Vector3 dir = motion / len;
            Shape cap = Capsule(pos);
            foreach (Shape s in blockers)
            {
                // conservative advancement: the gap shrinks at most as fast as the capsule moves
                float t = 0f;
                for (int i = 0; i < 64; i++)
                {
                    float gap = s.GapTo(cap.Moved(dir * t), out Vector3 at, out Vector3 n);
                    if (gap <= Gap)
                    {
                        // the gap is convex along the motion: if it isn't closing here, it never will
                        if (s.GapTo(cap.Moved(dir * (t + Gap)), out _, out _) < gap - 1e-5f && t / len < frac)
                        {
                            frac = t / len; normal = n; contact = at;
                        }
                        break;
                    }
                    t += gap - Gap * 0.5f;
                    if (t > len) break;
                }
            }
            return frac <= 1f;
        }

        /// <summary>
        /// Triggers are checked only when Move runs, and only OnTriggerEnter is sent; Unity also
        /// sends OnTriggerStay and OnTriggerExit from its physics step.
        /// </summary>
        void SendTriggers()
        {
            var now = new HashSet<Collider>();
            Shape cap = Capsule(transform.position);
            foreach (var (col, s) in Physics.Candidates(Physics.AllLayers, QueryTriggerInteraction.Collide, cap.Bounds()))
                if (col.isTrigger && col != this && s.GapTo(cap, out _, out _) <= 0f) now.Add(col);
            var before = touching.GetValue(this, _ => new HashSet<Collider>());
            touching.AddOrUpdate(this, now);
            foreach (Collider col in now)
            {
                if (before.Contains(col)) continue;
                Send(col.gameObject, this);
                Send(gameObject, col);
            }
        }

        // Trigger messages reach every MonoBehaviour on the object, enabled or not, as in Unity.
        static void Send(GameObject go, Collider other)
        {
            if (go == null) return;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, new[] { typeof(Collider) }, null);
                    if (m == null) continue;
                    try { m.Invoke(mb, new object[] { other }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    break;
                }
            }
        }
    }
}
