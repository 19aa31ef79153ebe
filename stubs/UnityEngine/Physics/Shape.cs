// Plain geometry behind the physics stand-in: a collider in world space is either an oriented box or a
// "round" shape, a segment swept by a radius (a capsule; a sphere when both ends meet).
using System;

namespace UnityEngine
{
    internal struct Shape
    {
        public bool box;
        public Vector3 c, ax, ay, az, h; // box: centre, unit axes, half extents
        public Vector3 p0, p1;           // round: segment
        public float r;

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 halfExtents) => new Shape
        {
            box = true, c = center, h = Abs(halfExtents),
            ax = rotation * Vector3.right, ay = rotation * Vector3.up, az = rotation * Vector3.forward,
        };

        public static Shape Round(Vector3 a, Vector3 b, float radius) =>
            new Shape { p0 = a, p1 = b, c = (a + b) * 0.5f, r = Math.Abs(radius) };

        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        public Shape Moved(Vector3 offset)
        {
            Shape s = this;
            s.c += offset; s.p0 += offset; s.p1 += offset;
            return s;
        }

        public Bounds Bounds()
        {
            if (box) return new Bounds(c, (Abs(ax) * h.x + Abs(ay) * h.y + Abs(az) * h.z) * 2f);
            var b = new Bounds(p0, Vector3.zero);
            b.Encapsulate(p1);
            b.Expand(2f * r);
            return b;
        }

        Vector3 Local(Vector3 p)
        {
            Vector3 d = p - c;
            return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
        }

        Vector3 World(Vector3 l) => c + ax * l.x + ay * l.y + az * l.z;

        Vector3 Axis(int i) => i == 0 ? ax : i == 1 ? ay : az;

        public Vector3 ClosestPoint(Vector3 p)
        {
            if (box)
            {
                Vector3 l = Local(p);
                return World(new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z)));
            }
            Vector3 s = SegClosest(p0, p1, p), d = p - s;
            float m = d.magnitude;
            return m <= r ? p : s + d * (r / m);
        }

        // Distance from p to the surface, negative inside.
        public float SignedDistance(Vector3 p)
        {
            if (!box) return (p - SegClosest(p0, p1, p)).magnitude - r;
            Vector3 l = Local(p);
            Vector3 q = new Vector3(Math.Abs(l.x) - h.x, Math.Abs(l.y) - h.y, Math.Abs(l.z) - h.z);
            float outside = new Vector3(Math.Max(q.x, 0f), Math.Max(q.y, 0f), Math.Max(q.z, 0f)).magnitude;
            return outside + Math.Min(Math.Max(q.x, Math.Max(q.y, q.z)), 0f);
        }

        // Outward surface normal for a point near or inside the shape.
        public Vector3 NormalAt(Vector3 p)
        {
            if (!box)
            {
                Vector3 d = p - SegClosest(p0, p1, p);
                return d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;
            }
            Vector3 o = p - ClosestPoint(p);
            if (o.sqrMagnitude > 1e-12f) return o.normalized;
            Vector3 l = Local(p);
            int best = 0;
            float bestGap = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float gap = h[i] - Math.Abs(l[i]);
                if (gap < bestGap) { bestGap = gap; best = i; }
            }
            return Axis(best) * (l[best] < 0 ? -1f : 1f);
        }

        public static Vector3 SegClosest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = Vector3.Dot(ab, ab);
            return l2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        // Closest points between segments p1q1 and p2q2 (Ericson, Real-Time Collision Detection 5.1.9).
        public static void SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, rr = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, rr);
            float s, t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps) { s = t = 0f; }
            else if (a <= eps) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float cc = Vector3.Dot(d1, rr);
                if (e <= eps) { t = 0f; s = Mathf.Clamp01(-cc / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > eps ? Mathf.Clamp01((b * f - cc * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-cc / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - cc) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // The point of segment ab deepest into (or nearest to) this shape.
        public Vector3 NearestOnSegment(Vector3 a, Vector3 b)
        {
            if (!box) { SegSeg(a, b, p0, p1, out Vector3 c1, out _); return c1; }
            Vector3 ab = b - a;
            if (ab.sqrMagnitude < 1e-12f) return a;
            // the signed distance to a box is convex along a line: golden-section search
            const float g = 0.618034f;
            float lo = 0f, hi = 1f, x1 = hi - g, x2 = g;
            float f1 = SignedDistance(a + ab * x1), f2 = SignedDistance(a + ab * x2);
            for (int i = 0; i < 36; i++)
            {
                if (f1 < f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - g * (hi - lo); f1 = SignedDistance(a + ab * x1); }
                else { lo = x1; x1 = x2; f1 = f2; x2 = lo + g * (hi - lo); f2 = SignedDistance(a + ab * x2); }
            }
            return a + ab * ((lo + hi) * 0.5f);
        }

        // Gap between a round shape and this one (negative when they overlap), with the points that realise it.
        public float GapTo(in Shape round, out Vector3 onRound, out Vector3 normal)
        {
            Vector3 s;
            if (box) s = NearestOnSegment(round.p0, round.p1);
            else SegSeg(round.p0, round.p1, p0, p1, out s, out _);
            normal = NormalAt(s);
            onRound = s - normal * round.r;
            return SignedDistance(s) - round.r;
        }

        // Casts a sphere of radius rad (0: a ray) from o along unit d; t is the distance travelled to first contact.
        // The caller rules out a start inside the (grown) shape.
        public bool Cast(Vector3 o, Vector3 d, float rad, out float t, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            if (box)
            {
                if (rad <= 0f)
                {
                    if (!Slab(o, d, h, out t, out int axis, out float sign)) return false;
                    normal = Axis(axis) * sign;
                    point = o + d * t;
                    return true;
                }
                // a box grown by a radius is three face-grown boxes and twelve edge capsules
                t = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 hh = h;
                    hh[i] += rad;
                    if (Slab(o, d, hh, out float ti, out _, out _) && ti < t) t = ti;
                }
                for (int i = 0; i < 3; i++)
                {
                    Vector3 e = Axis(i) * h[i], u = Axis((i + 1) % 3) * h[(i + 1) % 3], v = Axis((i + 2) % 3) * h[(i + 2) % 3];
                    for (int k = 0; k < 4; k++)
                    {
                        Vector3 m = c + ((k & 1) == 0 ? u : -u) + ((k & 2) == 0 ? v : -v);
                        if (RayCapsule(o, d, m - e, m + e, rad, out float ti) && ti < t) t = ti;
                    }
                }
                if (t == float.MaxValue) return false;
                Vector3 at = o + d * t;
                point = ClosestPoint(at);
                normal = NormalAt(at);
                return true;
            }
            if (!RayCapsule(o, d, p0, p1, r + rad, out t)) return false;
            Vector3 p = o + d * t;
            normal = NormalAt(p);
            point = p - normal * rad;
            return true;
        }

        bool Slab(Vector3 o, Vector3 d, Vector3 half, out float t, out int axis, out float sign)
        {
            Vector3 lo = Local(o);
            Vector3 ld = new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            axis = -1; sign = 0f; t = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-9f)
                {
                    if (Math.Abs(lo[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - lo[i]) / ld[i], t2 = (half[i] - lo[i]) / ld[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; sign = ld[i] > 0 ? -1f : 1f; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false;
            t = tmin;
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 center, float rad, out float t)
        {
            Vector3 m = o - center;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - rad * rad;
            t = 0f;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - MathF.Sqrt(disc);
            return t >= 0f;
        }

        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float rad, out float t)
        {
            t = float.MaxValue;
            if (RaySphere(o, d, a, rad, out float ts)) t = ts;
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                if (RaySphere(o, d, b, rad, out ts) && ts < t) t = ts;
                Vector3 u = ab / len, m = o - a;
                float md = Vector3.Dot(m, u), dd = Vector3.Dot(d, u);
                Vector3 mp = m - u * md, dp = d - u * dd;
                float qa = Vector3.Dot(dp, dp);
                if (qa > 1e-12f)
                {
                    float qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - rad * rad, disc = qb * qb - qa * qc;
                    if (disc >= 0f)
                    {
                        float tc = (-qb - MathF.Sqrt(disc)) / qa, s = md + tc * dd;
                        if (tc >= 0f && s >= 0f && s <= len && tc < t) t = tc;
                    }
                }
            }
            return t != float.MaxValue;
        }

        // Whether a and b overlap; if so, the shortest move of a (direction, distance) that separates them.
        public static bool Penetration(in Shape a, in Shape b, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (a.box && b.box) return BoxBox(a, b, ref direction, ref distance);
            if (!a.box)
            {
                float gap = b.GapTo(a, out _, out Vector3 n);
                if (gap >= 0f) return false;
                direction = n;
                distance = -gap;
                return true;
            }
            float g2 = a.GapTo(b, out _, out Vector3 n2);
            if (g2 >= 0f) return false;
            direction = -n2;
            distance = -g2;
            return true;
        }

        static bool BoxBox(in Shape a, in Shape b, ref Vector3 direction, ref float distance)
        {
            Vector3 tv = b.c - a.c;
            distance = float.MaxValue;
            for (int i = 0; i < 15; i++)
            {
                Vector3 l = i < 3 ? a.Axis(i) : i < 6 ? b.Axis(i - 3) : Vector3.Cross(a.Axis((i - 6) / 3), b.Axis((i - 6) % 3));
                float len = l.magnitude;
                if (len < 1e-5f) continue;
                l /= len;
                float ra = a.h.x * Math.Abs(Vector3.Dot(a.ax, l)) + a.h.y * Math.Abs(Vector3.Dot(a.ay, l)) + a.h.z * Math.Abs(Vector3.Dot(a.az, l));
                float rb = b.h.x * Math.Abs(Vector3.Dot(b.ax, l)) + b.h.y * Math.Abs(Vector3.Dot(b.ay, l)) + b.h.z * Math.Abs(Vector3.Dot(b.az, l));
                float dist = Vector3.Dot(tv, l), overlap = ra + rb - Math.Abs(dist);
                if (overlap <= 0f) return false;
                if (overlap < distance) { distance = overlap; direction = dist > 0f ? -l : l; }
            }
            return true;
        }
    }
}
