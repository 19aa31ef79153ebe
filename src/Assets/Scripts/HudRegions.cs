using UnityEngine;
using UnityEngine.UIElements;

// Builds the HUD's layer and region hierarchy programmatically: a menu layer, three
// absolutely-positioned overlay layers split into named regions, and a crosshair layer.
public static class HudRegions
{
    /// <summary>
    /// Children are added in draw order: later siblings render on top, so layer 3 is drawn above
    /// the crosshair, which is above layers 2 and 1 and the menu.
    /// </summary>
    public static void Build(VisualElement parent)
    {
        // Menu layer: the main menu and settings screen build their own container
        // hierarchies under here.
        parent.Add(Region("MenuLayer"));

        // Overlay layer 1: top half split into left/right, bottom half centered.
        var layer1 = Layer("Layer1", parent);
        // Unnamed rows only provide structure. Content goes into the named regions.
        var l1Top = Region(parent: layer1);
        l1Top.style.flexDirection = FlexDirection.Row;
        l1Top.style.height = Length.Percent(50);
        var l1TopLeft = Region("top-left", l1Top);
        l1TopLeft.style.width = Length.Percent(50);
        l1TopLeft.style.flexDirection = FlexDirection.Column;
        l1TopLeft.style.alignItems = Align.FlexStart;
        var l1TopRight = Region("top-right", l1Top);
        l1TopRight.style.width = Length.Percent(50);
        l1TopRight.style.alignItems = Align.Auto;
        var l1Bottom = Region("bottom-center", layer1);
        // ColumnReverse with FlexStart stacks children upward from the bottom edge, with the first
        // child lowest.
        l1Bottom.style.flexDirection = FlexDirection.ColumnReverse;
        l1Bottom.style.height = Length.Percent(50);
        l1Bottom.style.alignItems = Align.Center;
        l1Bottom.style.justifyContent = Justify.FlexStart;

        // Overlay layer 2: top half centered, bottom half split into left/right;
        // drawn over layer 1.
        var layer2 = Layer("Layer2", parent);
        var l2Top = Region("top-center", layer2);
        l2Top.style.alignItems = Align.Center;
        l2Top.style.height = Length.Percent(50);
        var l2Bottom = Region(parent: layer2);
        l2Bottom.style.flexDirection = FlexDirection.Row;
        l2Bottom.style.height = Length.Percent(50);
        var l2BottomLeft = Region("bottom-left", l2Bottom);
        // FlexEnd on a column pushes content to the right edge of the left half, towards the
        // screen centre.
        l2BottomLeft.style.alignItems = Align.FlexEnd;
        l2BottomLeft.style.justifyContent = Justify.FlexStart;
        l2BottomLeft.style.flexDirection = FlexDirection.Column;
        l2BottomLeft.style.width = Length.Percent(50);
        var l2BottomRight = Region("bottom-right", l2Bottom);
        l2BottomRight.style.width = Length.Percent(50);
        l2BottomRight.style.alignItems = Align.FlexStart;
        l2BottomRight.style.alignSelf = Align.Auto;

        // Crosshair layer: the in-game crosshair, centered.
        var crosshairLayer = Region("CrossHairLayer", parent);
        crosshairLayer.style.flexDirection = FlexDirection.Row;
        // In a row, Center on alignItems centres children vertically.
        crosshairLayer.style.alignItems = Align.Center;

        // Overlay layer 3: screen split into left and right halves.
        var layer3 = Layer("Layer3", parent);
        layer3.style.flexDirection = FlexDirection.Row;
        var l3Left = Region("full-left", layer3);
        l3Left.style.width = Length.Percent(50);
        l3Left.style.flexDirection = FlexDirection.Column;
        l3Left.style.alignItems = Align.FlexStart;
        var l3Right = Region("full-right", layer3);
        l3Right.style.width = Length.Percent(50);
        l3Right.style.alignItems = Align.Auto;
    }

    static VisualElement Region(string name = null, VisualElement parent = null)
    {
        var e = new VisualElement();
        if (name != null) e.name = name;
        // flexGrow lets a region fill its parent. The 50% sizes set below act as base sizes.
        e.style.flexGrow = 1f;
        e.style.backgroundColor = new StyleColor(Color.clear);
        parent?.Add(e);
        return e;
    }

    // A layer is an absolutely-positioned, full-size, padded region, so layers stack on top
    // of each other without reflowing one another.
    static VisualElement Layer(string name, VisualElement parent)
    {
        var layer = Region(name, parent);
        // flexShrink 0 keeps the full-size layer from being squeezed by its siblings.
        layer.style.flexShrink = 0f;
        layer.style.position = Position.Absolute;
        layer.style.width = Length.Percent(100);
        layer.style.height = Length.Percent(100);
        // This fixed 20px padding is separate from the left and right insets that HudFrame sets on
        // layers.
        layer.style.paddingLeft = 20;
        layer.style.paddingRight = 20;
        layer.style.paddingTop = 20;
        layer.style.paddingBottom = 20;
        return layer;
    }
}
