// Stands in for DOTween's DOTween and DOVirtual statics (DG.Tweening), and its player-loop driver.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>
        /// DOTween's SetTweensCapacity sets how many tweeners and sequences it preallocates; this
        /// stub ignores both numbers and only creates the driver object.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) => TweenManager.EnsureDriver();

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
            => new Tweener(duration, null, () => p => setter(startValue + (endValue - startValue) * p));
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
            => DOTween.To(x => onVirtualUpdate(x), from, to, duration);

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence().AppendInterval(delay);
            s.onStepComplete = callback;
            s.ignoreTimeScale = ignoreTimeScale;
            return s;
        }
    }

    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;

        internal static void Add(Tween t)
        {
            tweens.Add(t);
            EnsureDriver();
        }

        internal static void EnsureDriver()
        {
            if (driver != null) return;
            var go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            driver = go.AddComponent<DOTweenComponent>();
        }

        internal static void Update()
        {
            float dt = Time.deltaTime, unscaled = Time.unscaledDeltaTime;
            int n = tweens.Count;
            for (int i = 0; i < n; i++)
            {
                Tween t = tweens[i];
                if (t.active && t.parent == null) t.Tick(t.ignoreTimeScale ? unscaled : dt);
            }
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }
    }

    // Hidden object kept across scenes whose Update advances every tween.
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => TweenManager.Update();
    }
}
