// Stands in for DOTween's ShortcutExtensions (DG.Tweening): the DO… tweens the game starts on Unity objects.
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DG.Tweening
{
    public enum ShakeRandomnessMode { Full, Harmonic }

    public static class ShortcutExtensions
    {
        static Tweener Make(UnityEngine.Object target, float duration, Func<Action<float>> startup) => new Tweener(duration, target, startup);

        /// <summary>
        /// snapping is ignored here and in DOLocalMove, DOLocalMoveY and DOShakePosition. In
        /// DOTween, true makes the tween round every value it sets to a whole number.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, duration, () => { Vector3 a = target.position; return p => target.position = a + (endValue - a) * p; });

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, duration, () => { Vector3 a = target.localPosition; return p => target.localPosition = a + (endValue - a) * p; });

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Make(target, duration, () =>
            {
                float a = target.localPosition.y;
                return p => { Vector3 v = target.localPosition; v.y = a + (endValue - a) * p; target.localPosition = v; };
            });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Make(target, duration, () => { Vector3 a = target.localScale; return p => target.localScale = a + (endValue - a) * p; });

        // RotateMode.Fast: each Euler angle turns the short way round.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
            => Make(target, duration, () =>
            {
                Vector3 a = target.eulerAngles, d = endValue - a;
                d = new Vector3(Wrap(d.x), Wrap(d.y), Wrap(d.z));
                return p => target.rotation = Quaternion.Euler(a + d * p);
            });

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => Make(target, duration, () => { Quaternion a = target.rotation; return p => target.rotation = Quaternion.Slerp(a, endValue, p); });

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => Make(target, duration, () => { Quaternion a = target.localRotation; return p => target.localRotation = Quaternion.Slerp(a, endValue, p); });

        public static Tweener DOColor(this Light target, Color endValue, float duration)
            => Make(target, duration, () => { Color a = target.color; return p => target.color = a + (endValue - a) * p; });

        // Shakes the local position through vibrato*duration random offsets (shrinking when fadeOut) and back to the start.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            Tweener t = Make(target, duration, () =>
            {
                Vector3 a = target.localPosition;
                int n = Math.Max(2, (int)(vibrato * duration));
                var pts = new Vector3[n + 1];
                float jitter = Math.Clamp(randomness, 0, 180) / (randomnessMode == ShakeRandomnessMode.Harmonic ? 360f : 180f);
                Vector3 dir = RandomUnit();
                for (int i = 1; i < n; i++)
                {
                    dir = -dir + RandomUnit() * jitter;
                    dir = new Vector3(Math.Clamp(dir.x, -1, 1), Math.Clamp(dir.y, -1, 1), Math.Clamp(dir.z, -1, 1));
                    float k = fadeOut ? (float)(n - i) / n : 1;
                    pts[i] = new Vector3(dir.x * strength.x, dir.y * strength.y, dir.z * strength.z) * k;
                }
                return p =>
                {
                    float f = Math.Clamp(p, 0, 1) * n;
                    int i = Math.Min((int)f, n - 1);
                    target.localPosition = a + pts[i] + (pts[i + 1] - pts[i]) * (f - i);
                };
            });
            return t.SetEase(Ease.Linear);
        }

        static Vector3 RandomUnit() => new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));

        static float Wrap(float d)
        {
            d %= 360;
            return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
        }
    }
}
