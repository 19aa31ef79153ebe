/*
 * Shows a fluid as an icon plus a coloured name label, or as plain placeholder text.
 * FluidNameStyle holds the label styling as a static helper so other labels can share it.
 */
using UnityEngine.UIElements;

public class FluidNameElement : VisualElement
{
    private readonly IconElement _icon;
    private readonly Label _nameLabel;

    public new class UxmlFactory : UxmlFactory<FluidNameElement> {}

    public FluidNameElement()
    {
        AddToClassList("fluid-name-element");

        _icon = new IconElement();
        _icon.AddToClassList("fluid-name-icon");
        Add(_icon);

        _nameLabel = new Label { name = "name" };
        Add(_nameLabel);
    }

    public void SetFluid(FluidPrototypeId fluidId)
    {
        _icon.style.display = DisplayStyle.Flex;
        _icon.style.visibility = Visibility.Visible;
        _icon.SetFluid(fluidId);
        FluidNameStyle.Apply(_nameLabel, fluidId);
    }

    public void SetPlaceholder(string text, bool reserveIconSpace = false)
    {
        // With reserveIconSpace the icon keeps its place in the layout but stays invisible, so the
        // text lines up with rows that show a real icon. Otherwise the icon takes no space.
        _icon.style.display = reserveIconSpace ? DisplayStyle.Flex : DisplayStyle.None;
        _icon.style.visibility = Visibility.Hidden;
        _nameLabel.text = text;
        // Clearing the inline colour and the fluid-name class undoes FluidNameStyle.Apply, so
        // stylesheet rules govern the label again.
        _nameLabel.style.color = StyleKeyword.Null;
        _nameLabel.RemoveFromClassList("fluid-name");
    }
}

public static class FluidNameStyle
{
    public static void Apply(Label label, FluidPrototypeId fluidId)
    {
        var proto = FluidPrototypes.instance[fluidId];
        label.text = proto.englishName;
        label.style.color = proto.hudColor;
        label.AddToClassList("fluid-name");
    }
}
