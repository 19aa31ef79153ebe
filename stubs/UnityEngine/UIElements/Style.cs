// Stands in for UI Toolkit's inline style (IStyle, IResolvedStyle) and its value types: plain values, no USS.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Wrap { NoWrap, Wrap, WrapReverse }
    public enum WhiteSpace { Normal, NoWrap, Pre, PreWrap }
    public enum Overflow { Visible, Hidden }

    public struct Length
    {
        public float value;
        public LengthUnit unit;
        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new Length(value);
    }

    public struct StyleLength
    {
        public Length value;
        public StyleKeyword keyword;
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
    }

    public struct StyleFloat
    {
        public float value;
        public StyleKeyword keyword;
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword k) { value = 0; keyword = k; }
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    }

    public struct StyleColor
    {
        public Color value;
        public StyleKeyword keyword;
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword k) { value = Color.clear; keyword = k; }
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
    }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public T value;
        public StyleKeyword keyword;
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public bool Equals(StyleEnum<T> o) => keyword == o.keyword && EqualityComparer<T>.Default.Equals(value, o.value);
        public override bool Equals(object o) => o is StyleEnum<T> s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(value, keyword);
    }

    public struct Background
    {
        public Sprite sprite;
        public VectorImage vectorImage;
    }

    public struct StyleBackground
    {
        public Background value;
        public StyleKeyword keyword;
        public StyleBackground(Sprite v) { value = new Background { sprite = v }; keyword = StyleKeyword.Undefined; }
        public StyleBackground(VectorImage v) { value = new Background { vectorImage = v }; keyword = StyleKeyword.Undefined; }
        public StyleBackground(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
    }

    public struct FontDefinition
    {
        public Font font;
        public static FontDefinition FromFont(Font f) => new FontDefinition { font = f };
    }

    public struct StyleFontDefinition
    {
        public FontDefinition value;
        public StyleKeyword keyword;
        public StyleFontDefinition(FontDefinition v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFontDefinition(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleFontDefinition(StyleKeyword k) => new StyleFontDefinition(k);
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength fontSize { get; set; }
        StyleFloat opacity { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleColor color { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleFontDefinition unityFontDefinition { get; set; }
    }

    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        float width { get; }
        float height { get; }
    }

    // An element's inline style. Setting what places or shows the element tells the owner, which sends
    // GeometryChangedEvent when its rectangle changes.
    sealed class InlineStyle : IStyle
    {
        readonly VisualElement owner;
        StyleEnum<DisplayStyle> m_display = StyleKeyword.Null;
        StyleLength m_left = StyleKeyword.Null, m_top = StyleKeyword.Null, m_width = StyleKeyword.Null, m_height = StyleKeyword.Null;
        internal InlineStyle(VisualElement owner) { this.owner = owner; }

        /// <summary>
        /// Only display, left, top, width and height tell the owner when set; every other setter
        /// here only stores its value. In Unity, any inline style change marks the element for
        /// restyling and repainting.
        /// </summary>
        public StyleEnum<DisplayStyle> display { get => m_display; set { m_display = value; owner.GeometryMayHaveChanged(); } }
        public StyleLength left { get => m_left; set { m_left = value; owner.GeometryMayHaveChanged(); } }
        public StyleLength top { get => m_top; set { m_top = value; owner.GeometryMayHaveChanged(); } }
        public StyleLength width { get => m_width; set { m_width = value; owner.GeometryMayHaveChanged(); } }
        public StyleLength height { get => m_height; set { m_height = value; owner.GeometryMayHaveChanged(); } }
        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength maxWidth { get; set; } = StyleKeyword.Null;
        public StyleLength marginLeft { get; set; } = StyleKeyword.Null;
        public StyleLength marginTop { get; set; } = StyleKeyword.Null;
        public StyleLength marginRight { get; set; } = StyleKeyword.Null;
        public StyleLength marginBottom { get; set; } = StyleKeyword.Null;
        public StyleLength paddingLeft { get; set; } = StyleKeyword.Null;
        public StyleLength paddingTop { get; set; } = StyleKeyword.Null;
        public StyleLength paddingRight { get; set; } = StyleKeyword.Null;
        public StyleLength paddingBottom { get; set; } = StyleKeyword.Null;
        public StyleLength fontSize { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleFloat flexShrink { get; set; } = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get; set; } = StyleKeyword.Null;
        public StyleEnum<Wrap> flexWrap { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignItems { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignSelf { get; set; } = StyleKeyword.Null;
        public StyleEnum<Justify> justifyContent { get; set; } = StyleKeyword.Null;
        public StyleEnum<WhiteSpace> whiteSpace { get; set; } = StyleKeyword.Null;
        public StyleEnum<Overflow> overflow { get; set; } = StyleKeyword.Null;
        public StyleColor color { get; set; } = StyleKeyword.Null;
        public StyleColor backgroundColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderRightColor { get; set; } = StyleKeyword.Null;
        public StyleColor unityBackgroundImageTintColor { get; set; } = StyleKeyword.Null;
        public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;
        public StyleFontDefinition unityFontDefinition { get; set; } = StyleKeyword.Null;
    }
}
