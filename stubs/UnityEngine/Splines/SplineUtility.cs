// Stand-in for UnityEngine.Splines.SplineUtility: evaluation by spline parameter (0-1 along the arc length).
using System;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public static class SplineUtility
    {
        const float k_Tension = 1f / 3f;

        public static bool Evaluate<T>(this T spline, float t, out float3 position, out float3 tangent, out float3 upVector)
            where T : ISpline
        {
            if (spline.Count < 1)
            {
                position = tangent = upVector = Vector3.zero;
                return false;
            }
            if (spline.Count == 1)
            {
                BezierKnot knot = spline[0];
                position = knot.Position;
                tangent = knot.WorldTangentOut;
                upVector = knot.Up;
                return true;
            }
            int curveIndex = SplineToCurveT(spline, t, out float curveT);
            BezierCurve curve = spline.GetCurve(curveIndex);
            position = CurveUtility.EvaluatePosition(curve, curveT);
            tangent = CurveUtility.EvaluateTangent(curve, curveT);
            upVector = spline.GetCurveUpVector(curveIndex, curveT);
            return true;
        }

        // The curve that spline parameter `splineT` falls on, and the parameter within that curve.
        public static int SplineToCurveT<T>(this T spline, float splineT, out float curveT) where T : ISpline
        {
            int knotCount = spline.Count;
            if (knotCount <= 1)
            {
                curveT = 0f;
                return 0;
            }
            float distance = Mathf.Clamp01(splineT) * spline.GetLength(), start = 0f;
            int curveCount = spline.Closed ? knotCount : knotCount - 1;
            for (int i = 0; i < curveCount; i++)
            {
                float curveLength = spline.GetCurveLength(i);
                if (distance <= start + curveLength)
                {
                    curveT = spline.GetCurveInterpolation(i, distance - start);
                    return i;
                }
                start += curveLength;
            }
            curveT = 1f;
            return curveCount - 1;
        }

        // The spline parameter of curve parameter `curve` (its whole part the curve index, its fraction the position on it).
        public static float CurveToSplineT<T>(this T spline, float curve) where T : ISpline
        {
            if (spline.Count <= 1 || curve < 0f) return 0f;
            int curveCount = spline.Closed ? spline.Count : spline.Count - 1;
            if (curve >= curveCount) return 1f;
            int index = (int)MathF.Floor(curve);
            float distance = 0f;
            for (int i = 0; i < index; i++) distance += spline.GetCurveLength(i);
            distance += CurveUtility.CalculateLength(spline.GetCurve(index), curve - index);
            float length = spline.GetLength();
            return length > 0f ? distance / length : 0f;
        }

        internal static float SumCurveLengths<T>(T spline) where T : ISpline
        {
            float length = 0f;
            int curveCount = spline.Count < 2 ? 0 : spline.Closed ? spline.Count : spline.Count - 1;
            for (int i = 0; i < curveCount; i++) length += spline.GetCurveLength(i);
            return length;
        }

        // Catmull-Rom style tangent through `current`, weighted by the distances to its neighbours.
        internal static Vector3 GetAutoSmoothTangent(Vector3 previous, Vector3 current, Vector3 next)
        {
            // Unity's public GetAutoSmoothTangent takes the tension as an argument, defaulting to
            // 1/3. This stub always uses k_Tension.
            float d1 = Vector3.Distance(previous, current), d2 = Vector3.Distance(current, next);
            if (d1 == 0f) return (next - current) * 0.1f;
            if (d2 == 0f) return (current - previous) * 0.1f;
            float d1A = MathF.Pow(d1, k_Tension), d1A2 = MathF.Pow(d1, 2f * k_Tension);
            float d2A = MathF.Pow(d2, k_Tension), d2A2 = MathF.Pow(d2, 2f * k_Tension);
            return (d1A2 * next - d2A2 * previous + (d2A2 - d1A2) * current) / (3f * d1A * (d1A + d2A));
        }
    }
}
