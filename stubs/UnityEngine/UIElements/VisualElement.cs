// Stands in for UnityEngine.UIElements.VisualElement: a real element tree with USS class names, panel
// attach/detach, focus, inline style, callbacks with bubbling and scheduled items. No layout: `layout` and
// `resolvedStyle` give what the inline style set.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }

    public class VisualElement : IEventHandler, IResolvedStyle, IVisualElementScheduler
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }
        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits { }

        internal readonly List<VisualElement> children = new List<VisualElement>();
        internal readonly List<string> classes = new List<string>();
        internal readonly List<StyleSheet> sheets = new List<StyleSheet>();
        internal Panel elementPanel;
        internal List<ScheduledItem> scheduled;
        internal Rect lastLayout;
        internal bool hasLayout;
        InlineStyle m_style;
        List<(Type type, Delegate callback, Action<EventBase> invoke)> callbacks;

        public string name { get; set; }
        public PickingMode pickingMode { get; set; }
        public bool focusable { get; set; }
        public int tabIndex { get; set; }
        public bool enabledSelf { get; private set; } = true;
        public VisualElement parent { get; private set; }
        public IPanel panel => elementPanel;
        public IStyle style => m_style ??= new InlineStyle(this);
        public IResolvedStyle resolvedStyle => this;
        public IVisualElementScheduler schedule => this;
        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);
        public Action<MeshGenerationContext> generateVisualContent { get; set; }
        public virtual VisualElement contentContainer => this;

        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public void SetEnabled(bool value) => enabledSelf = value;

        // Visibility is inherited: an element without its own value takes its parent's.
        public bool visible
        {
            get
            {
                for (VisualElement e = this; e != null; e = e.parent)
                {
                    StyleEnum<Visibility> v = e.m_style?.visibility ?? StyleKeyword.Null;
                    if (v.keyword == StyleKeyword.Undefined) return v.value == Visibility.Visible;
                }
                return true;
            }
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        internal bool displayed => m_style == null || m_style.display != DisplayStyle.None;

        public Rect layout => new Rect(Resolve(m_style?.left, true), Resolve(m_style?.top, false),
            Resolve(m_style?.width, true), Resolve(m_style?.height, false));
        DisplayStyle IResolvedStyle.display => displayed ? DisplayStyle.Flex : DisplayStyle.None;
        float IResolvedStyle.width => Resolve(m_style?.width, true);
        float IResolvedStyle.height => Resolve(m_style?.height, false);

        float Resolve(StyleLength? s, bool horizontal)
        {
            // A length that is unset, or set by a keyword such as Auto, resolves to 0 here.
            // Unity's layout would size it from flex and content instead.
            if (s == null || s.Value.keyword != StyleKeyword.Undefined) return 0f;
            Length l = s.Value.value;
            if (l.unit == LengthUnit.Pixel) return l.value;
            if (parent == null) return 0f;
            return (horizontal ? parent.resolvedStyle.width : parent.resolvedStyle.height) * l.value / 100f;
        }

        // ---- classes ----
        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !classes.Contains(className)) classes.Add(className);
        }
        public void RemoveFromClassList(string className) => classes.Remove(className);
        public bool ClassListContains(string className) => classes.Contains(className);
        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        // ---- hierarchy (through contentContainer, as in Unity) ----
        public int childCount => contentContainer.children.Count;
        public VisualElement this[int index] => contentContainer.children[index];
        public void Add(VisualElement child) => Insert(contentContainer.children.Count, child);
        public void Insert(int index, VisualElement child) => contentContainer.HierarchyInsert(index, child);
        public void RemoveAt(int index) => contentContainer.HierarchyRemoveAt(index);
        public void RemoveFromHierarchy() => parent?.HierarchyRemoveAt(parent.children.IndexOf(this));

        public void Remove(VisualElement element)
        {
            VisualElement c = contentContainer;
            if (element == null || element.parent != c) throw new ArgumentException("This VisualElement is not my child");
            c.HierarchyRemoveAt(c.children.IndexOf(element));
        }

        public void Clear()
        {
            VisualElement c = contentContainer;
            while (c.children.Count > 0) c.HierarchyRemoveAt(c.children.Count - 1);
        }

        internal void HierarchyInsert(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentException("Cannot add null child");
            if (child == this) throw new ArgumentException("Cannot insert element as its own child");
            if (index < 0 || index > children.Count) throw new ArgumentOutOfRangeException(nameof(index));
            if (child.parent == this)
            {
                int old = children.IndexOf(child);
                children.RemoveAt(old);
                children.Insert(old < index ? index - 1 : index, child);
                return;
            }
            child.RemoveFromHierarchy();
            children.Insert(index, child);
            child.parent = this;
            Panel.Change(child, elementPanel);
        }

        internal void HierarchyRemoveAt(int index)
        {
            VisualElement child = children[index];
            children.RemoveAt(index);
            child.parent = null;
            Panel.Change(child, null);
        }

        internal void CollectTree(List<VisualElement> into)
        {
            into.Add(this);
            foreach (VisualElement c in children) c.CollectTree(into);
        }

        // ---- focus ----
        public void Focus()
        {
            if (elementPanel == null || !focusable || !enabledInHierarchy || !visible || elementPanel.focusController.focusedElement == this) return;
            // No FocusOutEvent, BlurEvent, FocusInEvent or FocusEvent is sent, unlike Unity. The
            // element that had the focus loses it silently, and the new one only runs Focused().
            elementPanel.focusController.focusedElement = this;
            Focused();
        }

        // What the control itself does on taking the focus (a TextField selects its text).
        internal virtual void Focused() { }

        // ---- events ----
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            callbacks ??= new List<(Type, Delegate, Action<EventBase>)>();
            foreach (var c in callbacks) if (c.callback.Equals(callback)) return;
            callbacks.Add((typeof(TEventType), callback, e => callback((TEventType)e)));
        }

        static readonly Queue<(VisualElement, EventBase)> queued = new Queue<(VisualElement, EventBase)>();
        static bool dispatching;

        // Events reach only elements in a panel, as in Unity; they go to the target, then up its ancestors if
        // they bubble. One sent while another is being handled waits until that one is done.
        public void SendEvent(EventBase e)
        {
            if (elementPanel == null) return;
            e.target ??= this;
            queued.Enqueue((this, e));
            if (dispatching) return;
            dispatching = true;
            try
            {
                while (queued.Count > 0)
                {
                    (VisualElement target, EventBase evt) = queued.Dequeue();
                    // There is no trickle-down phase. Callbacks registered on ancestors see an
                    // event only after its target, and only if it bubbles, whereas Unity offers
                    // ancestors the event on the way down first.
                    for (VisualElement el = target; el != null && !evt.isPropagationStopped; el = evt.bubbles ? el.parent : null)
                        el.Deliver(evt);
                }
            }
            finally
            {
                dispatching = false;
                queued.Clear();
            }
        }

        internal void Deliver(EventBase e)
        {
            e.target ??= this;
            e.currentTarget = this;
            if (callbacks != null)
            {
                Type type = e.GetType();
                foreach (var c in callbacks.ToArray())
                    if (c.type == type) c.invoke(e);
            }
            // Each element the event reaches runs its own default action here, ancestors included.
            // Unity runs the default action only on the event's target, once propagation is over.
            if (!e.isDefaultPrevented) ExecuteDefaultAction(e);
        }

        // What the control itself does with an event that reaches it (a Button's click...).
        internal virtual void ExecuteDefaultAction(EventBase e) { }

        // ---- scheduling, layout and repaint ----
        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action timerUpdateEvent) => new ScheduledItem(this, timerUpdateEvent);

        internal void GeometryMayHaveChanged()
        {
            if (elementPanel != null) UiLoop.geometryQueue.Add(this);
        }

        public void MarkDirtyRepaint()
        {
            if (elementPanel != null) UiLoop.repaintQueue.Add(this);
        }
    }

    public struct VisualElementStyleSheetSet
    {
        readonly VisualElement owner;
        internal VisualElementStyleSheetSet(VisualElement owner) { this.owner = owner; }
        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) throw new ArgumentNullException(nameof(styleSheet));
            if (!owner.sheets.Contains(styleSheet)) owner.sheets.Add(styleSheet);
        }
        public void Clear() => owner.sheets.Clear();
    }
}
