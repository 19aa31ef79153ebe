// Stands in for UnityEngine.MonoBehaviour and its coroutines (Coroutine, WaitForSeconds, WaitUntil...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal int order;       // DefaultExecutionOrder
        internal long sequence;   // creation order, for a stable loop order
        internal PlayerLoopRunner.Callbacks callbacks;

        /// <summary>
        /// On an inactive object, the first Step here just ends the routine, while Unity logs an
        /// error and starts nothing.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            PlayerLoopRunner.coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines()
        {
            foreach (var co in PlayerLoopRunner.coroutines) if (co.owner == this) co.done = true;
        }
    }

    public class YieldInstruction { }
    /// <summary>
    /// Coroutine.Step treats these like yield return null, so the routine resumes at the next
    /// frame's step. Unity resumes at the end of the frame or after FixedUpdate.
    /// </summary>
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaledTime + waitTime;
                if (Time.unscaledTime < until) return true;
                until = -1;
                return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int steppedFrame = -1;
        float resumeAt = -1;
        Coroutine waitingFor;

        // Runs the routine until its next wait; called once a frame after Update.
        internal void Step()
        {
            if (steppedFrame == Time.frameCount) return;
            steppedFrame = Time.frameCount;
            while (!done)
            {
                if (owner == null || !owner.gameObject.Alive) { done = true; return; }
                if (resumeAt >= 0) { if (Time.time < resumeAt) return; resumeAt = -1; }
                if (waitingFor != null) { if (!waitingFor.done) return; waitingFor = null; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: resumeAt = Time.time + w.seconds; return;
                    case Coroutine c: waitingFor = c; continue;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return;
                }
            }
        }
    }
}
