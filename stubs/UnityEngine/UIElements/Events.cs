// Stands in for UI Toolkit's events: EventBase, the event types the game uses, GetPooled (fresh instances here).
using System;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool isPropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }

        public void StopPropagation() => isPropagationStopped = true;
        public void PreventDefault() => isDefaultPrevented = true;
        /// <summary>
        /// Does nothing here; in Unity, disposing a pooled event returns it to its pool for reuse.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Always builds a new event in this stub, whereas Unity takes a recycled instance from a
        /// pool.
        /// </summary>
        public static T GetPooled() => new T();
    }

    public class ClickEvent : EventBase<ClickEvent> { public ClickEvent() { bubbles = true; } }
    public class MouseUpEvent : EventBase<MouseUpEvent> { public MouseUpEvent() { bubbles = true; } }
    public class GeometryChangedEvent : EventBase<GeometryChangedEvent> { }
    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent> { public NavigationSubmitEvent() { bubbles = true; } }

    public class NavigationMoveEvent : EventBase<NavigationMoveEvent>
    {
        public enum Direction { None, Left, Up, Right, Down, Next, Previous }
        public Direction direction { get; private set; }
        public NavigationMoveEvent() { bubbles = true; }
        public static NavigationMoveEvent GetPooled(Direction direction)
        {
            NavigationMoveEvent e = GetPooled();
            e.direction = direction;
            return e;
        }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; private set; }
        public T newValue { get; private set; }
        public ChangeEvent() { bubbles = true; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            ChangeEvent<T> e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : PanelChangedEventBase<T>, new()
    {
        public IPanel originPanel { get; private set; }
        public IPanel destinationPanel { get; private set; }
        public static T GetPooled(IPanel originPanel, IPanel destinationPanel)
        {
            T e = GetPooled();
            e.originPanel = originPanel;
            e.destinationPanel = destinationPanel;
            return e;
        }
    }

    public class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }
    public class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }
}
