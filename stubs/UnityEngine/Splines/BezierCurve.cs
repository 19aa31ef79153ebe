// Stand-in for UnityEngine.Splines.BezierCurve and CurveUtility: cubic Bezier evaluation, length and up vectors.
using System;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public struct BezierCurve
    {
        public float3 P0, P1, P2, P3;

        public BezierCurve(float3 p0, float3 p1, float3 p2, float3 p3) { P0 = p0; P1 = p1; P2 = p2; P3 = p3; }

        // The curve from knot a to knot b.
        internal BezierCurve(BezierKnot a, BezierKnot b)
            : this(a.Position, (Vector3)a.Position + a.WorldTangentOut, (Vector3)b.Position + b.WorldTangentIn, b.Position) { }
    }

    public static class CurveUtility
    {
        const int k_Resolution = 30;
        const int k_NormalsPerCurve = 16;

        public static float3 EvaluatePosition(BezierCurve curve, float t)
        {
            float u = 1f - t;
            return u * u * u * (Vector3)curve.P0 + 3f * u * u * t * (Vector3)curve.P1
                + 3f * u * t * t * (Vector3)curve.P2 + t * t * t * (Vector3)curve.P3;
        }

        public static float3 EvaluateTangent(BezierCurve curve, float t)
        {
            float u = 1f - t;
            Vector3 p0 = curve.P0, p1 = curve.P1, p2 = curve.P2, p3 = curve.P3;
            return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }

        // Length (up to curve parameter `upTo`) as the sum of chords between evenly spaced samples.
        public static float CalculateLength(BezierCurve curve, float upTo = 1f)
        {
            // Unity's CalculateLength takes a sample count as its second argument. Here the count
            // is fixed at k_Resolution (30), and the second argument is the curve parameter where
            // measuring stops: upTo 0.5 sums 30 chords over the first half of the curve.
            float length = 0f;
            Vector3 prev = curve.P0;
            for (int i = 1; i <= k_Resolution; i++)
            {
                Vector3 p = EvaluatePosition(curve, upTo * i / k_Resolution);
                length += Vector3.Distance(prev, p);
                prev = p;
            }
            return length;
        }

        // The curve parameter at which the arc length from the start reaches `distance`.
        internal static float GetDistanceToInterpolation(BezierCurve curve, float distance)
        {
            if (distance <= 0f) return 0f;
            float travelled = 0f;
            Vector3 prev = curve.P0;
            for (int i = 1; i <= k_Resolution; i++)
            {
                Vector3 p = EvaluatePosition(curve, i / (float)k_Resolution);
                float step = Vector3.Distance(prev, p);
                if (travelled + step >= distance)
                    return (i - 1 + (step > 0f ? (distance - travelled) / step : 0f)) / k_Resolution;
                travelled += step;
                prev = p;
            }
            return 1f;
        }

        // Rotation-minimising frames (double reflection) carried from `startUp` along the curve, then
        // turned progressively so that the frame meets `endUp` at the end.
        internal static Vector3 EvaluateUpVector(BezierCurve curve, float t, Vector3 startUp, Vector3 endUp)
        {
            Vector3 p0 = curve.P0, p3 = curve.P3;
            Vector3 linear = (p3 - p0) / 3f;
            if (((Vector3)curve.P1 - p0).sqrMagnitude < 1e-10f) curve.P1 = p0 + linear;
            if (((Vector3)curve.P2 - p3).sqrMagnitude < 1e-10f) curve.P2 = p3 - linear;

            var normals = new Vector3[k_NormalsPerCurve];
            var tangents = new Vector3[k_NormalsPerCurve];
            Vector3 x0 = p0, t0 = ((Vector3)EvaluateTangent(curve, 0f)).normalized;
            Vector3 r0 = Vector3.ProjectOnPlane(startUp, t0).normalized;
            normals[0] = r0;
            tangents[0] = t0;
            for (int i = 1; i < k_NormalsPerCurve; i++)
            {
                float ti = i / (k_NormalsPerCurve - 1f);
                Vector3 x1 = EvaluatePosition(curve, ti), t1 = ((Vector3)EvaluateTangent(curve, ti)).normalized;
                Vector3 v1 = x1 - x0;
                float c1 = Vector3.Dot(v1, v1);
                Vector3 rL = r0, tL = t0;
                if (c1 > 1e-12f)
                {
                    rL = r0 - (2f / c1) * Vector3.Dot(v1, r0) * v1;
                    tL = t0 - (2f / c1) * Vector3.Dot(v1, t0) * v1;
                }
                Vector3 v2 = t1 - tL;
                float c2 = Vector3.Dot(v2, v2);
                Vector3 r1 = c2 > 1e-12f ? rL - (2f / c2) * Vector3.Dot(v2, rL) * v2 : rL;
                normals[i] = r1;
                tangents[i] = t1;
                x0 = x1; t0 = t1; r0 = r1;
            }

            int last = k_NormalsPerCurve - 1;
            Vector3 end = Vector3.ProjectOnPlane(endUp, tangents[last]);
            if (end.sqrMagnitude > 1e-12f)
            {
                float angle = Vector3.Angle(normals[last], end);
                if (Vector3.Dot(tangents[last], Vector3.Cross(normals[last], end)) < 0f) angle = -angle;
                for (int i = 1; i < k_NormalsPerCurve; i++)
                    normals[i] = Quaternion.AngleAxis(angle * i / last, tangents[i]) * normals[i];
            }

            float f = Mathf.Clamp01(t) * last;
            int a = Math.Min((int)f, last - 1);
            return Vector3.Lerp(normals[a], normals[a + 1], f - a).normalized;
        }
    }
}
