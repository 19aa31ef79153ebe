// Stands in for the UI Toolkit controls the game builds: TextElement/Label/Button, value fields sending
// ChangeEvent<T> (Toggle, Slider, IntegerField, TextField taking typed text, DropdownField) and ScrollView.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    // A ClickEvent reaching the button (or one of its children) invokes `clicked`.
    public class Button : TextElement
    {
        public event Action clicked;
        public Button() { focusable = true; }
        public Button(Action clickEvent) : this() { clicked += clickEvent; }

        internal override void ExecuteDefaultAction(EventBase e)
        {
            if ((e is ClickEvent || e is NavigationSubmitEvent) && enabledInHierarchy) clicked?.Invoke();
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not VisualElement element) return false;
            element.RegisterCallback(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        TValueType m_value;
        protected BaseField() { focusable = true; }

        // Sends ChangeEvent<T> from the field when the value really changes (and the field is in a panel).
        public virtual TValueType value
        {
            get => m_value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_value, value)) return;
                TValueType previous = m_value;
                SetValueWithoutNotify(value);
                SendEvent(ChangeEvent<TValueType>.GetPooled(previous, m_value));
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_value = newValue;
    }

    public class Toggle : BaseField<bool>
    {
        public string text { get; set; }
        internal override void ExecuteDefaultAction(EventBase e)
        {
            if ((e is ClickEvent || e is NavigationSubmitEvent) && enabledInHierarchy) value = !value;
        }
    }

    public class IntegerField : BaseField<int> { }

    // Focused, it takes what is typed (Input.inputString, '\b' for Backspace), sending ChangeEvent<string>; as Unity's
    // (selectAllOnFocus), taking the focus selects all its text, so that what is typed next replaces it.
    public class TextField : BaseField<string>
    {
        bool selectAll;
        public TextField() { SetValueWithoutNotify(""); }

        internal override void Focused() => selectAll = true;

        internal void Type(string typed)
        {
            string text = value ?? "";
            foreach (char c in typed)
            {
                if (selectAll) text = "";
                else if (c == '\b' && text.Length > 0) text = text.Substring(0, text.Length - 1);
                if (c != '\b') text += c;
                selectAll = false;
            }
            value = text;
        }
    }

    // Keeps the value between lowValue and highValue (0 and 10 until set), as Unity's Slider does.
    public class Slider : BaseField<float>
    {
        float m_low, m_high = 10f;
        public float lowValue { get => m_low; set { m_low = value; this.value = base.value; } }
        public float highValue { get => m_high; set { m_high = value; this.value = base.value; } }
        public override float value
        {
            get => base.value;
            set => base.value = Mathf.Clamp(value, Mathf.Min(m_low, m_high), Mathf.Max(m_low, m_high));
        }
    }

    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; } = new List<string>();
        public DropdownField() { }
        public DropdownField(List<string> choices, int defaultIndex)
        {
            this.choices = choices;
            index = defaultIndex;
        }

        public int index
        {
            get => choices?.IndexOf(value) ?? -1;
            set => this.value = choices != null && value >= 0 && value < choices.Count ? choices[value] : null;
        }
    }

    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    // ScrollView > contentViewport > contentContainer, where added children go. No layout, so scrollOffset is kept as set.
    public class ScrollView : VisualElement
    {
        readonly VisualElement m_content = new VisualElement { name = "unity-content-container" };
        public VisualElement contentViewport { get; } = new VisualElement { name = "unity-content-viewport" };
        public override VisualElement contentContainer => m_content;
        public Vector2 scrollOffset { get; set; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }

        public ScrollView() : this(ScrollViewMode.Vertical) { }
        public ScrollView(ScrollViewMode scrollViewMode)
        {
            HierarchyInsert(0, contentViewport);
            contentViewport.HierarchyInsert(0, m_content);
        }
    }
}
