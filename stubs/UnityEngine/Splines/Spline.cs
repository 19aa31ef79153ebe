// Stand-in for UnityEngine.Splines.Spline: an editable list of Bezier knots (with the game's UpVectorCalcType).
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    [Serializable]
    public class Spline : ISpline
    {
        readonly List<BezierKnot> m_Knots = new List<BezierKnot>();

        public bool Closed { get; set; }
        public UpVectorCalcType UpVectorCalcType { get; set; }

        public Spline() { }

        // Knots through the given points with AutoSmooth tangents from the neighbouring points
        // (an open end mirrors its one neighbour).
        public Spline(IEnumerable<float3> knotPositions, TangentMode tangentMode = TangentMode.AutoSmooth, bool closed = false)
        {
            Closed = closed;
            var points = new List<Vector3>();
            foreach (var p in knotPositions) points.Add(p);
            int n = points.Count;
            for (int i = 0; i < n; i++)
            {
                Vector3 cur = points[i];
                Vector3 prev = i > 0 || closed ? points[(i - 1 + n) % n] : (n > 1 ? 2f * cur - points[1] : cur);
                Vector3 next = i < n - 1 || closed ? points[(i + 1) % n] : (n > 1 ? 2f * cur - points[n - 2] : cur);
                // The tangentMode argument is ignored, so every knot gets an AutoSmooth tangent
                // whatever mode is passed, whereas Unity applies the mode it is given.
                Vector3 tangent = SplineUtility.GetAutoSmoothTangent(prev, cur, next);
                Quaternion rot = tangent == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(tangent);
                m_Knots.Add(new BezierKnot(cur, Vector3.back * tangent.magnitude, Vector3.forward * tangent.magnitude, rot));
            }
        }

        public int Count => m_Knots.Count;
        public BezierKnot this[int index] { get => m_Knots[index]; set => m_Knots[index] = value; }
        public void Add(BezierKnot knot) => m_Knots.Add(knot);
        public void Clear() => m_Knots.Clear();

        public BezierCurve GetCurve(int index) => new BezierCurve(m_Knots[index], m_Knots[(index + 1) % m_Knots.Count]);
        public float GetCurveLength(int index) => CurveUtility.CalculateLength(GetCurve(index));
        public float GetLength() => SplineUtility.SumCurveLengths(this);
        public float GetCurveInterpolation(int curveIndex, float curveDistance) =>
            CurveUtility.GetDistanceToInterpolation(GetCurve(curveIndex), curveDistance);

        public float3 GetCurveUpVector(int index, float t)
        {
            BezierKnot a = m_Knots[index], b = m_Knots[(index + 1) % m_Knots.Count];
            return UpVectorCalcType == UpVectorCalcType.Lerped
                ? Vector3.Lerp(a.Up, b.Up, t).normalized
                : CurveUtility.EvaluateUpVector(GetCurve(index), t, a.Up, b.Up);
        }

        public IEnumerator<BezierKnot> GetEnumerator() => m_Knots.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
