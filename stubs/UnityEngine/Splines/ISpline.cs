// Stand-in for UnityEngine.Splines.ISpline: what Spline and NativeSpline share for evaluation.
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public interface ISpline : IReadOnlyList<BezierKnot>
    {
        bool Closed { get; }
        float GetLength();
        BezierCurve GetCurve(int index);
        float GetCurveLength(int index);
        float3 GetCurveUpVector(int index, float t);
        float GetCurveInterpolation(int curveIndex, float curveDistance);
    }
}
