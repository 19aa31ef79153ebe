// Stands in for DOTween's Sequence (DG.Tweening): nested tweens, intervals and callbacks on one timeline.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; }

        List<Item> items = new List<Item>();
        float lastInsert, lastTime = -1;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(lastInsert, t);
        public Sequence AppendInterval(float interval) { if (!started) duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);

        public Sequence Insert(float atPosition, Tween t)
        {
            if (started || t == null || !t.active || t.parent != null || t == this) return this;
            t.parent = this;
            atPosition += t.delay;
            t.delay = t.elapsedDelay = 0;
            t.delayDone = true;
            t.autoKill = false;
            if (t.loops < 0) t.loops = 1;
            lastInsert = atPosition;
            items.Add(new Item { at = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (started || callback == null) return this;
            items.Add(new Item { at = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }

        protected override void Startup() => items = items.OrderBy(i => i.at).ToList();

        protected override void Apply(float eased, int loop)
        {
            float from = lastTime, to = eased * duration;
            lastTime = to;
            bool fwd = to >= from;
            for (int k = 0; k < items.Count && active; k++)
            {
                Item i = items[fwd ? k : items.Count - 1 - k];
                if (i.callback != null)
                {
                    if (fwd ? i.at > from && i.at <= to : i.at < from && i.at >= to) Fire(i.callback);
                }
                else if (Math.Max(from, to) >= i.at && Math.Min(from, to) <= i.at + i.tween.FullDuration)
                    i.tween.GotoPos(to - i.at);
            }
        }

        internal override void LoopRestart()
        {
            lastTime = -1;
            for (int k = items.Count - 1; k >= 0 && active; k--)
                if (items[k].tween != null && items[k].tween.started) items[k].tween.GotoPos(0);
        }

        internal override void Killed()
        {
            foreach (Item i in items)
                if (i.tween != null) { i.tween.active = false; i.tween.Killed(); }
        }
    }
}
