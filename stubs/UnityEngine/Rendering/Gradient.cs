// Stand-in for UnityEngine.Gradient and its keys: Evaluate interpolates the keys as Unity does.
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set => _colorKeys = Sorted(value, k => k.time);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set => _alphaKeys = Sorted(value, k => k.time);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            var k = (T[])keys.Clone();
            Array.Sort(k, (a, b) => time(a).CompareTo(time(b)));
            return k;
        }

        public Color Evaluate(float time)
        {
            var c = Sample(_colorKeys, time, k => k.time, k => (Vector4)k.color);
            c.w = Sample(_alphaKeys, time, k => k.time, k => new Vector4(k.alpha, 0, 0, 0)).x;
            return c;
        }

        // Before the first key gives the first, after the last the last; Fixed steps to the next key.
        Vector4 Sample<T>(T[] keys, float t, Func<T, float> time, Func<T, Vector4> value)
        {
            if (keys.Length == 0) return new Vector4(1, 1, 1, 1);
            if (t <= time(keys[0])) return value(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                float t0 = time(keys[i - 1]), t1 = time(keys[i]);
                if (t > t1) continue;
                if (mode == GradientMode.Fixed) return value(keys[i]);
                float f = t1 > t0 ? (t - t0) / (t1 - t0) : 1f;
                Vector4 a = value(keys[i - 1]), b = value(keys[i]);
                return a + (b - a) * f;
            }
            return value(keys[keys.Length - 1]);
        }
    }
}
