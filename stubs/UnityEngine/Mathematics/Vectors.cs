// Stand-in for Unity.Mathematics float2, float3, float4 and quaternion, with Unity's conversions to and from UnityEngine types.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2
    {
        public float x, y;

        public float2(float x, float y) { this.x = x; this.y = y; }

        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);
    }

    [Serializable]
    public struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
    }

    [Serializable]
    public struct float4
    {
        public float x, y, z, w;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator float4(UnityEngine.Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator UnityEngine.Vector4(float4 v) => new UnityEngine.Vector4(v.x, v.y, v.z, v.w);
    }

    [Serializable]
    public struct quaternion
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
    }
}
