// Stand-in for UnityEngine.Splines.BezierKnot: a position, a rotation, and two tangents in the knot's rotated space.
using System;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    [Serializable]
    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;
        public quaternion Rotation;

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
            Rotation = rotation;
        }

        internal Vector3 WorldTangentIn => (Quaternion)Rotation * (Vector3)TangentIn;
        internal Vector3 WorldTangentOut => (Quaternion)Rotation * (Vector3)TangentOut;
        internal Vector3 Up => (Quaternion)Rotation * Vector3.up;

        internal BezierKnot Transform(Matrix4x4 m)
        {
            Quaternion rot = Rotation;
            Quaternion newRot = Quaternion.LookRotation(m.MultiplyVector(rot * Vector3.forward), m.MultiplyVector(rot * Vector3.up));
            Quaternion inv = Quaternion.Inverse(newRot);
            return new BezierKnot(m.MultiplyPoint3x4(Position),
                inv * m.MultiplyVector(WorldTangentIn), inv * m.MultiplyVector(WorldTangentOut), newRot);
        }
    }

    /// <summary>
    /// Only AutoSmooth is defined here, while the package's TangentMode also has Linear, Mirrored,
    /// Continuous and Broken.
    /// </summary>
    public enum TangentMode
    {
        AutoSmooth = 0
    }

    // How a spline's up vector runs along a curve: rotation-minimising from the first knot's up,
    // turned to meet the next knot's up, or a plain blend of the two knots' up vectors.
    public enum UpVectorCalcType
    {
        RotationMinimizing,
        Lerped
    }
}
