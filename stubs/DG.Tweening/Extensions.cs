// Stands in for DOTween's TweenSettingsExtensions and TweenExtensions (DG.Tweening); like DOTween, they tolerate a null tween.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null) { t.ease = ease; t.amplitude = overshoot; }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (t != null) { t.ease = ease; t.amplitude = amplitude; t.period = period; }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t != null && !t.started) { t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops; t.loopType = loopType; }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.parent == null && !t.started) { t.delay = delay; t.delayDone = delay <= 0; }
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null && t.parent == null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null) t.link = gameObject;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            // This only sets the time-scale flag, while DOTween's SetUpdate(bool) also resets the
            // tween's update type to DOTween's default.
            if (t != null) t.ignoreTimeScale = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        static bool Controllable(Tween t) => t != null && t.active && t.parent == null;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (Controllable(t)) t.DoKill(complete);
        }

        public static void Complete(this Tween t)
        {
            if (Controllable(t) && t.loops >= 0) { t.delayDone = true; t.GotoPos(t.FullDuration); }
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Controllable(t)) t.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            // This only clears playing, while DOTween's Pause also fires the tween's OnPause
            // callback, and this stub has no way to set one.
            if (Controllable(t)) t.playing = false;
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (!Controllable(t)) return;
            if (t.backwards) { t.backwards = false; t.playing = false; }
            t.DoPlay();
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!Controllable(t)) return;
            if (!t.backwards) { t.backwards = true; t.playing = false; }
            t.DoPlay();
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (!Controllable(t)) return;
            t.playing = false;
            if (includeDelay) { t.elapsedDelay = 0; t.delayDone = t.delay <= 0; }
            t.GotoPos(0);
            t.playing = false;
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (!Controllable(t)) return;
            t.Rewind(includeDelay);
            t.backwards = false;
            t.DoPlay();
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!Controllable(t)) return;
            t.delayDone = true;
            t.elapsedDelay = t.delay;
            t.GotoPos(to);
            t.playing = false;
            if (andPlay) t.DoPlay();
        }

        public static float Duration(this Tween t, bool includeLoops = true)
            => t == null || !t.active ? 0 : includeLoops ? t.FullDuration : t.duration;

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;
    }
}
