// Stand-in for Unity.Mathematics.float4x4: four columns, converting to and from UnityEngine.Matrix4x4.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float4x4
    {
        public float4 c0, c1, c2, c3;

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

        public static readonly float4x4 identity = new float4x4(
            new float4(1f, 0f, 0f, 0f), new float4(0f, 1f, 0f, 0f), new float4(0f, 0f, 1f, 0f), new float4(0f, 0f, 0f, 1f));

        public static implicit operator float4x4(UnityEngine.Matrix4x4 m) => new float4x4(
            new float4(m.m00, m.m10, m.m20, m.m30), new float4(m.m01, m.m11, m.m21, m.m31),
            new float4(m.m02, m.m12, m.m22, m.m32), new float4(m.m03, m.m13, m.m23, m.m33));

        public static implicit operator UnityEngine.Matrix4x4(float4x4 m) => new UnityEngine.Matrix4x4
        {
            m00 = m.c0.x, m10 = m.c0.y, m20 = m.c0.z, m30 = m.c0.w,
            m01 = m.c1.x, m11 = m.c1.y, m21 = m.c1.z, m31 = m.c1.w,
            m02 = m.c2.x, m12 = m.c2.y, m22 = m.c2.z, m32 = m.c2.w,
            m03 = m.c3.x, m13 = m.c3.y, m23 = m.c3.z, m33 = m.c3.w
        };
    }
}
