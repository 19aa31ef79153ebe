// Stand-in for UnityEngine.Random: one process-wide generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so unlike Unity's inclusive range, the maximum is reached only
        /// through float rounding.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * (float)rng.NextDouble();

        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? (int)rng.NextInt64(minInclusive, maxExclusive)
            : minInclusive > maxExclusive ? (int)rng.NextInt64(maxExclusive + 1L, minInclusive + 1L)
            : minInclusive;

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), t = Range(0f, 2f * MathF.PI), s = MathF.Sqrt(1f - z * z);
                return new Vector3(s * MathF.Cos(t), s * MathF.Sin(t), z);
            }
        }
    }
}
