// Stands in for the panels' part of Unity's player loop: scheduled items (IVisualElementScheduler), keyboard
// typing and navigation of the focused element, GeometryChangedEvent after elements join a panel or are resized, and
// generateVisualContent for elements marked dirty (Painter2D draws nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        void ExecuteLater(long delayMs);
    }

    sealed class ScheduledItem : IVisualElementScheduledItem
    {
        readonly VisualElement element;
        readonly Action action;
        internal long start, delay, interval;
        internal bool isLive;
        bool active;

        internal ScheduledItem(VisualElement element, Action action)
        {
            this.element = element;
            this.action = action;
            Resume();
        }

        public IVisualElementScheduledItem StartingIn(long delayMs) { delay = delayMs; return this; }
        public IVisualElementScheduledItem Every(long intervalMs) { interval = intervalMs; return this; }

        public void ExecuteLater(long delayMs)
        {
            Resume();
            start = UiLoop.Now;
            delay = delayMs;
        }

        void Resume()
        {
            if (active) return;
            active = true;
            start = UiLoop.Now;
            (element.scheduled ??= new List<ScheduledItem>()).Add(this);
            if (element.elementPanel != null) UiLoop.Live(this);
        }

        // Runs once after the delay, or every interval after it; only while the element is in a panel.
        internal void Run(long now)
        {
            if (interval > 0)
            {
                start = now;
                delay = interval;
            }
            else
            {
                active = false;
                element.scheduled.Remove(this);
                UiLoop.Unlive(this);
            }
            action();
        }
    }

    public class MeshGenerationContext
    {
        internal MeshGenerationContext() { }
        public Painter2D painter2D { get; } = new Painter2D();
    }

    public enum LineCap { Butt, Round }
    public enum ArcDirection { Clockwise, CounterClockwise }

    public struct Angle
    {
        float degrees;
        public static Angle Degrees(float value) => new Angle { degrees = value };
        public static implicit operator Angle(float value) => Degrees(value);
    }

    public class Painter2D
    {
        public float lineWidth { get; set; } = 1f;
        public LineCap lineCap { get; set; }
        public Color strokeColor { get; set; } = Color.black;
        public Color fillColor { get; set; } = Color.black;
        public void BeginPath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle, ArcDirection direction = ArcDirection.Clockwise) { }
        public void ClosePath() { }
        public void Stroke() { }
        public void Fill() { }
    }

    sealed class UiLoop : MonoBehaviour
    {
        static UiLoop instance;
        static readonly List<ScheduledItem> live = new List<ScheduledItem>();
        internal static readonly HashSet<VisualElement> geometryQueue = new HashSet<VisualElement>();
        internal static readonly HashSet<VisualElement> repaintQueue = new HashSet<VisualElement>();

        internal static long Now => (long)(Time.unscaledTimeAsDouble * 1000);

        internal static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("UIElementsPanelUpdater");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<UiLoop>();
        }

        internal static void Live(ScheduledItem item)
        {
            if (item.isLive) return;
            item.isLive = true;
            live.Add(item);
        }

        internal static void Unlive(ScheduledItem item)
        {
            if (!item.isLive) return;
            item.isLive = false;
            live.Remove(item);
        }

        internal static void Attached(VisualElement e)
        {
            e.hasLayout = false;
            geometryQueue.Add(e);
            repaintQueue.Add(e);
            if (e.scheduled == null) return;
            foreach (ScheduledItem item in e.scheduled)
            {
                item.start = Now;
                Live(item);
            }
        }

        internal static void Detached(VisualElement e)
        {
            geometryQueue.Remove(e);
            repaintQueue.Remove(e);
            if (e.scheduled != null)
                foreach (ScheduledItem item in e.scheduled) Unlive(item);
        }

        // The focused text field of each panel takes what was typed; arrow keys move and Return submits from the focused
        // element of each panel.
        void Update()
        {
            if (Input.inputString.Length > 0)
                foreach (Panel p in Panel.all.ToArray())
                    if (p.focusController.focusedElement is TextField f && f.enabledInHierarchy) f.Type(Input.inputString);
            // Only the arrow keys give a direction: Tab and Shift+Tab are not mapped, so Next and
            // Previous never come from the keyboard here, while Unity's panels send them to move
            // focus.
            NavigationMoveEvent.Direction d =
                Input.GetKeyDown(KeyCode.UpArrow) ? NavigationMoveEvent.Direction.Up :
                Input.GetKeyDown(KeyCode.DownArrow) ? NavigationMoveEvent.Direction.Down :
                Input.GetKeyDown(KeyCode.LeftArrow) ? NavigationMoveEvent.Direction.Left :
                Input.GetKeyDown(KeyCode.RightArrow) ? NavigationMoveEvent.Direction.Right : NavigationMoveEvent.Direction.None;
            bool submit = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            if (d == NavigationMoveEvent.Direction.None && !submit) return;
            foreach (Panel p in Panel.all.ToArray())
            {
                VisualElement focused = p.focusController.focusedElement;
                if (focused == null) continue;
                if (d != NavigationMoveEvent.Direction.None) focused.SendEvent(NavigationMoveEvent.GetPooled(d));
                if (submit) focused.SendEvent(NavigationSubmitEvent.GetPooled());
            }
        }

        void LateUpdate()
        {
            long now = Now;
            foreach (ScheduledItem item in live.ToArray())
            {
                if (!item.isLive || now < item.start + item.delay) continue;
                try { item.Run(now); }
                catch (Exception x) { Debug.LogException(x); }
            }

            for (int pass = 0; pass < 10 && geometryQueue.Count > 0; pass++)
            {
                VisualElement[] batch = new VisualElement[geometryQueue.Count];
                geometryQueue.CopyTo(batch);
                geometryQueue.Clear();
                foreach (VisualElement e in batch)
                {
                    Rect r = e.layout;
                    if (e.elementPanel == null || e.hasLayout && r.Equals(e.lastLayout)) continue;
                    e.hasLayout = true;
                    e.lastLayout = r;
                    foreach (VisualElement c in e.children) geometryQueue.Add(c);
                    try { e.Deliver(GeometryChangedEvent.GetPooled()); }
                    catch (Exception x) { Debug.LogException(x); }
                }
            }

            VisualElement[] dirty = new VisualElement[repaintQueue.Count];
            repaintQueue.CopyTo(dirty);
            repaintQueue.Clear();
            foreach (VisualElement e in dirty)
            {
                if (e.elementPanel == null || e.generateVisualContent == null || !e.displayed) continue;
                try { e.generateVisualContent(new MeshGenerationContext()); }
                catch (Exception x) { Debug.LogException(x); }
            }
        }
    }
}
