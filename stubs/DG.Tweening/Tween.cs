// Stands in for DOTween's Tween and Tweener (DG.Tweening): timing, delay, loops, easing and callbacks.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType { Restart, Yoyo, Incremental }

    public abstract class Tween
    {
        internal float duration, delay, elapsedDelay, position, amplitude = 1.70158f, period;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, playing = true, backwards, autoKill = true, ignoreTimeScale, started, delayDone, complete;
        internal GameObject link;
        internal Sequence parent;
        internal TweenCallback onStart, onPlay, onUpdate, onStepComplete, onComplete, onKill;

        protected Tween() { TweenManager.Add(this); }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        // Captures start values; called the first time the tween is played or moved.
        protected virtual void Startup() { }
        // Applies the eased progress (0..1) of loop number `loop`.
        protected abstract void Apply(float eased, int loop);
        internal virtual void LoopRestart() { }
        internal virtual void Killed() { }

        internal static void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            // Exceptions from callbacks are always caught and logged here, whereas DOTween catches
            // them only in its safe mode and otherwise lets them propagate.
            try { cb(); }
            catch (Exception e) { Debug.LogWarning("An error inside a tween callback was taken care of: " + e.Message + "\n" + e.StackTrace); }
        }

        int LoopOf(float pos)
        {
            if (duration <= 0) return 0;
            int l = (int)Math.Ceiling(pos / duration) - 1;
            return Math.Clamp(l, 0, loops < 0 ? int.MaxValue : loops - 1);
        }

        void ApplyLoopTime(float local, int loop)
        {
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) local = duration - local;
            Apply(duration > 0 ? EaseManager.Evaluate(ease, local / duration, duration, amplitude, period) : 1f, loop);
        }

        // Moves the tween to `to` (seconds from its start, loops included), firing the callbacks passed on the way.
        internal void GotoPos(float to)
        {
            bool wasStarted = started;
            if (!started)
            {
                started = true;
                Startup();
                if (!active) return;
                Fire(onStart);
                if (parent == null && playing) Fire(onPlay);
                if (!active) return;
            }
            float full = FullDuration;
            to = Math.Clamp(to, 0f, full);
            float from = position;
            if (wasStarted && to == from) return;
            position = to;
            int fl = LoopOf(from), tl = LoopOf(to);
            while (fl != tl)
            {
                bool fwd = tl > fl;
                ApplyLoopTime(fwd ? duration : 0f, fl);
                if (!active) return;
                Fire(onStepComplete);
                if (!active) return;
                fl += fwd ? 1 : -1;
                if (fwd && loopType != LoopType.Yoyo) LoopRestart();
            }
            ApplyLoopTime(to - tl * duration, tl);
            if (!active) return;
            Fire(onUpdate);
            if (!active) return;
            complete = to >= full;
            if (complete && (to > from || !wasStarted))
            {
                if (parent == null) playing = false;
                Fire(onStepComplete);
                if (!active) return;
                Fire(onComplete);
                if (autoKill && parent == null) DoKill(false);
            }
            else if (to <= 0 && to < from && parent == null) playing = false;
        }

        // One frame of the player loop for a top-level tween.
        internal void Tick(float dt)
        {
            // Only kill-on-destroy linking is modeled; DOTween's other link behaviours, which
            // pause, restart, complete or kill a tween when its GameObject is disabled or enabled,
            // are not handled here.
            if (link is not null && link == null) { DoKill(false); return; }
            if (!playing) return;
            if (!delayDone)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                delayDone = true;
            }
            if (loops < 0 && loopType != LoopType.Incremental && duration > 0 && position > 2000 * duration)
                position -= 2 * duration * (int)(position / (2 * duration) - 1);
            GotoPos(position + (backwards ? -dt : dt));
        }

        internal void DoKill(bool completeFirst)
        {
            if (!active) return;
            if (completeFirst && loops >= 0) { delayDone = true; GotoPos(FullDuration); }
            if (!active) return;
            active = playing = false;
            Killed();
            Fire(onKill);
        }

        internal void DoPlay()
        {
            if (!active || parent != null || playing) return;
            if (!started || (backwards ? position > 0 : position < FullDuration))
            {
                playing = true;
                Fire(onPlay);
            }
        }
    }

    // A tween of one value; the startup delegate reads the start value and returns the setter of progress.
    public class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly Func<Action<float>> startup;
        Action<float> set;

        internal Tweener(float duration, UnityEngine.Object target, Func<Action<float>> startup)
        {
            this.duration = duration;
            this.target = target;
            this.startup = startup;
        }

        bool TargetGone => target is not null && target == null;

        // As DOTween's safe mode: a tween whose target is gone, or whose setter throws, is killed.
        void Run(Action a)
        {
            if (!TargetGone)
                try { a(); return; }
                catch (Exception e) { Debug.LogWarning("Tween killed after an error in its target: " + e.Message); }
            Tween root = this;
            while (root.parent != null) root = root.parent;
            root.DoKill(false);
        }

        protected override void Startup() => Run(() => set = startup());

        protected override void Apply(float eased, int loop)
        {
            if (set != null) Run(() => set(loopType == LoopType.Incremental ? eased + loop : eased));
        }
    }
}
