using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;

/// <summary>
/// Builds a set of <see cref="BezierKnot"/>s that traverse <c>points</c> with
/// rounded corners. For each interior vertex (corner V) and its neighbours A and C
/// - where A is the previous point, C the next, and V the corner itself - three
/// knots are produced: an offset knot before V (on the A side), an extra knot at
/// the midpoint of the offset and control points flanking V (which bends into a
/// curve), and an offset knot after V (on the C side).
/// </summary>
public static class SmoothCornerSplineTool
{
    private struct State
    {
        public float off;
        public float cpOff;
        public Vector3 prevUp;
        public Vector3 prevTangent;
        public List<BezierKnot> knots;
    }

    // A near-zero tangent length used where a knot needs an (almost) empty handle.
    private const float tinyOffset = 0.0001f;

    /// <summary>
    /// Generates the knots for <paramref name="points"/>. Open splines get a knot at
    /// each end plus three per interior corner; closed splines (three or more points)
    /// get three knots per point, wrapping around.
    /// </summary>
    public static List<BezierKnot> generate(List<Vector3> points, float off, float cpOff, bool closed = false)
    {
        State state = new State { off = off, cpOff = cpOff, knots = new List<BezierKnot>() };

        // Drop near-duplicate consecutive points: they form no real segment, and
        // their zero-length tangents would create NaN knots.
        for (int i = 1; i < points.Count;)
        {
            // A squared distance under 0.0002 means the points are closer than about 0.014 units.
            // Points are removed from the caller's own list.
            if (Vector3.SqrMagnitude(points[i] - points[i - 1]) < 0.0002f)
            {
                points.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        // With fewer than two points there is no segment, so an empty list comes back.
        if (points.Count < 2)
        {
            return state.knots;
        }

        // Closed: every point is a corner, with neighbours wrapping around.
        if (closed && points.Count >= 3)
        {
            int n = points.Count;
            // The frame is seeded from the closing edge, last point to first, which is the
            // direction into the first corner.
            seedFrame(points[0] - points[n - 1], ref state);
            for (int i = 0; i < n; i++)
            {
                Vector3 aPoint = points[(i - 1 + n) % n];
                Vector3 bPoint = points[i];
                Vector3 cPoint = points[(i + 1) % n];
                addCornerPoints(aPoint, bPoint, cPoint, ref state);
            }
            return state.knots;
        }

        // From here the spline is open. A closed request with only two points is also built this
        // way.
        Vector3 point = points[0];

        // First point of spline
        {
            Vector3 tangent = points[1] - point;
            seedFrame(tangent, ref state);

            // Each first point of each spline also needs a tangent,
            // that tangent is always in the backwards direction.
            add(point, tangent, Vector3.back * cpOff, Vector3.forward * tinyOffset, ref state);
        }

        // All other points between start and end...
        for (int i = 1; i < points.Count - 1; i++)
        {
            Vector3 aPoint = points[i - 1];
            Vector3 bPoint = points[i];
            Vector3 cPoint = points[i + 1];
            addCornerPoints(aPoint, bPoint, cPoint, ref state);
        }

        // Last point of spline
        point = points[points.Count - 1];
        {
            Vector3 previousPoint = points[points.Count - 2];
            Vector3 tangent = (point - previousPoint);
            // The end knot gets near-empty handles on both sides.
            add(point, tangent, Vector3.back * tinyOffset, Vector3.forward * tinyOffset, ref state);
        }

        return state.knots;
    }

    /// <summary>
    /// Seeds the up vector for the first knot from its tangent direction: the cross
    /// product of the tangent with world y when the tangent runs mostly along x, or
    /// with world x otherwise, so the seed axis is never parallel to the tangent.
    /// </summary>
    private static void seedFrame(Vector3 tangent, ref State state)
    {
        // Choosing the axis by the larger of x and y keeps the cross product from collapsing to
        // zero. A tangent along z works with either axis.
        Vector3 flatUp = Math.Abs(tangent.x) > Math.Abs(tangent.y)
            ? new Vector3(0f, 1f, 0f)
            : new Vector3(1f, 0f, 0f);
        state.prevUp = Vector3.Cross(tangent, flatUp).normalized;
        state.prevTangent = tangent;
    }

    /// <summary>
    /// Adds a knot, rotating <see cref="State.prevUp"/> by the rotation from the
    /// previous tangent to <paramref name="tangent"/> and building that knot's
    /// rotation from the result.
    /// </summary>
    private static void add(Vector3 pos, Vector3 tangent, Vector3 tangentIn, Vector3 tangentOut, ref State state)
    {
        // Up is turned by the same rotation as the tangent, so it follows the path instead of
        // being rebuilt from world axes at each knot.
        Quaternion quateroni = Quaternion.FromToRotation(state.prevTangent, tangent);
        state.prevUp = quateroni * state.prevUp;
        Quaternion rot = Quaternion.LookRotation(tangent, state.prevUp);
        // BezierKnot tangents are local to the knot's rotation, so back and forward here point
        // along the knot's own direction.
        state.knots.Add(new BezierKnot(pos, tangentIn, tangentOut, rot));
        state.prevTangent = tangent;
    }

    /// <summary>
    /// Adds the three knots (straight-ish in, arc through middle, straight-ish out)
    /// for a single corner vertex <paramref name="b"/>, approached from
    /// <paramref name="a"/> and leading to <paramref name="c"/>.
    /// </summary>
    private static void addCornerPoints(Vector3 a, Vector3 b, Vector3 c, ref State state)
    {
        Vector3 toA = a - b;
        Vector3 toC = c - b;
        float lengthA = toA.magnitude;
        float lengthC = toC.magnitude;

        // Both offsets are capped at a quarter of the shorter adjacent side.
        float offUsed = Math.Min(state.off, Math.Min(lengthA, lengthC) / 4f);
        // E.g. off 2 with sides 4 and 12 gives min(2, 4/4) = 1. Each corner uses at most a quarter
        // of a shared side, so the knots of its two corners cannot cross.
        float cpOffUsed = Math.Min(state.cpOff, Math.Min(lengthA, lengthC) / 4f);
        float half = cpOffUsed / 2f;

        // The lengths are read before normalising because the cap above needs them.
        toA /= lengthA;
        toC /= lengthC;

        Vector3 off_v = b + (toA * offUsed);
        Vector3 off_c = b + (toC * offUsed);

        Vector3 cp_v = -toA * cpOffUsed;
        Vector3 cp_c = -toC * cpOffUsed;

        // This works out to b + (toA + toC)(offUsed - cpOffUsed)/2, so with equal offsets the
        // middle knot sits on the corner itself.
        Vector3 center = (off_v + cp_v + off_c + cp_c) / 2.0f;

        Vector3 toOff = b - off_v;
        add(off_v, toOff, Vector3.back * tinyOffset, Vector3.forward * cpOffUsed, ref state);

        // Equals (toC - toA) * cpOffUsed, which points from the A side toward the C side.
        Vector3 dir = cp_v - cp_c;
        add(center, dir, Vector3.back * half, Vector3.forward * half, ref state);

        Vector3 toNext = c - off_c;
        add(off_c, toNext, Vector3.back * cpOffUsed, Vector3.forward * tinyOffset, ref state);
    }
}
