// Stands in for DOTween's Ease and EaseManager (DG.Tweening): Robert Penner's easing equations.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's Ease also has Flash, InFlash, OutFlash and InOutFlash after InOutBounce, which
    /// this stub lacks. The members it does have keep DOTween's order, which Evaluate's arithmetic
    /// on the values relies on.
    /// </summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
    }

    static class EaseManager
    {
        // t is the elapsed fraction (0..1); the elastic period is in seconds, as in DOTween.
        internal static float Evaluate(Ease ease, float t, float duration, float amplitude, float period)
        {
            if (ease <= Ease.Linear) return t;
            int family = ((int)ease - 2) / 3, mode = ((int)ease - 2) % 3;
            float p = period > 0 && duration > 0 ? period / duration : 0.3f;
            float In(float x) => family == 7 ? 1 - OutElastic(1 - x, amplitude, p) : EaseIn(family, x, amplitude);
            return mode switch
            {
                0 => In(t),
                1 => family == 7 ? OutElastic(t, amplitude, p) : 1 - In(1 - t),
                _ => t < 0.5f ? In(2 * t) / 2 : 1 - In(2 - 2 * t) / 2,
            };
        }

        static float EaseIn(int family, float x, float s) => family switch
        {
            0 => 1 - MathF.Cos(x * MathF.PI / 2),
            <= 4 => MathF.Pow(x, family + 1),
            5 => x <= 0 ? 0 : MathF.Pow(2, 10 * (x - 1)),
            6 => 1 - MathF.Sqrt(Math.Max(0f, 1 - x * x)),
            8 => x * x * ((s + 1) * x - s),
            _ => 1 - BounceOut(1 - x),
        };

        static float OutElastic(float x, float a, float p)
        {
            if (x <= 0) return 0;
            if (x >= 1) return 1;
            float s;
            if (a < 1) { a = 1; s = p / 4; }
            else s = p / (2 * MathF.PI) * MathF.Asin(1 / a);
            return a * MathF.Pow(2, -10 * x) * MathF.Sin((x - s) * 2 * MathF.PI / p) + 1;
        }

        static float BounceOut(float x)
        {
            const float k = 7.5625f, d = 2.75f;
            if (x < 1 / d) return k * x * x;
            if (x < 2 / d) { x -= 1.5f / d; return k * x * x + 0.75f; }
            if (x < 2.5f / d) { x -= 2.25f / d; return k * x * x + 0.9375f; }
            x -= 2.625f / d;
            return k * x * x + 0.984375f;
        }
    }
}
