// Stand-in for UnityEngine.Splines.NativeSpline: a read-only copy of knots in native memory, transformed by a matrix.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public struct NativeSpline : ISpline, IDisposable
    {
        NativeArray<BezierKnot> m_Knots;
        bool m_Closed;

        // `splits` (knot indices where the spline breaks) is only ever passed as null by the game.
        // Up vectors are worked out on demand, so `cacheUpVectors` changes nothing.
        public NativeSpline(IReadOnlyList<BezierKnot> knots, IReadOnlyList<int> splits, bool closed, float4x4 transform,
            bool cacheUpVectors = false, Allocator allocator = Allocator.Temp)
        {
            if (splits != null && splits.Count > 0) throw new NotSupportedException("NativeSpline splits");
            Matrix4x4 m = transform;
            m_Knots = new NativeArray<BezierKnot>(knots.Count, allocator);
            for (int i = 0; i < knots.Count; i++)
                m_Knots[i] = m == Matrix4x4.identity ? knots[i] : knots[i].Transform(m);
            m_Closed = closed;
        }

        public bool Closed => m_Closed;
        public int Count => m_Knots.Length;
        public BezierKnot this[int index] => m_Knots[index];

        public BezierCurve GetCurve(int index) => new BezierCurve(m_Knots[index], m_Knots[(index + 1) % m_Knots.Length]);
        public float GetCurveLength(int index) => CurveUtility.CalculateLength(GetCurve(index));
        public float GetLength() => SplineUtility.SumCurveLengths(this);
        public float GetCurveInterpolation(int curveIndex, float curveDistance) =>
            CurveUtility.GetDistanceToInterpolation(GetCurve(curveIndex), curveDistance);
        public float3 GetCurveUpVector(int index, float t) =>
            CurveUtility.EvaluateUpVector(GetCurve(index), t, m_Knots[index].Up, m_Knots[(index + 1) % m_Knots.Length].Up);

        public void Dispose() => m_Knots.Dispose();

        public IEnumerator<BezierKnot> GetEnumerator()
        {
            for (int i = 0; i < m_Knots.Length; i++) yield return m_Knots[i];
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
