/*
 * Builds a tooltip showing a prop's name, its upper-cased type, an optional craft cost, an
 * optional description, and an extraContent container that callers can fill. Create fills the
 * labels from the prototype found through the handle's pointer. CreatePreview takes the strings
 * directly and hides the cost. The root's "has-extra" class follows extraContent's child count.
 */
using UnityEngine.UIElements;

public class PropTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly Label _subtitleLabel;
    private readonly Label _costLabel;
    private readonly Label _descriptionLabel;
    /// <summary>
    /// Public so callers can append their own rows below the description.
    /// </summary>
    public readonly VisualElement extraContent;

    public PropTooltip()
    {
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(_nameLabel);

        _subtitleLabel = new Label();
        _subtitleLabel.AddToClassList("tooltip-subtitle");
        headingRow.Add(_subtitleLabel);

        Add(headingRow);

        _costLabel = new Label();
        _costLabel.AddToClassList("hudtext");
        _costLabel.AddToClassList("tooltip-prop-cost");
        Add(_costLabel);

        _descriptionLabel = new Label { name = "description" };
        _descriptionLabel.AddToClassList("hudtext");
        Add(_descriptionLabel);

        extraContent = new VisualElement();
        extraContent.AddToClassList("tooltip-prop-extra");
        // The class is re-evaluated only when a geometry change event fires, so it tracks children
        // added or removed after the next layout pass.
        extraContent.RegisterCallback<GeometryChangedEvent>(_ =>
            EnableInClassList("has-extra", extraContent.childCount > 0));
        Add(extraContent);
    }

    public static PropTooltip CreatePreview(string name, string descriptiveType, string description)
    {
        var tooltip = new PropTooltip();
        tooltip._nameLabel.text = name;
        tooltip._subtitleLabel.text = descriptiveType.ToUpper();
        // Preview always hides the cost, but it shows the description even when that text is
        // empty.
        tooltip._costLabel.style.display = DisplayStyle.None;
        tooltip._descriptionLabel.text = description;
        return tooltip;
    }

    public static unsafe PropTooltip Create(PropHandle propHandle, bool showCost = false, bool showDescription = false)
    {
        var tooltip = new PropTooltip();
        PropPrototype proto = PropPrototypes.instance[propHandle.p->prototypeId];

        tooltip._nameLabel.text = proto.name;
        tooltip._subtitleLabel.text = proto.descriptiveType.ToUpper();
        // The cost text is built even when it will be hidden, so the prototype's cost item id must
        // resolve in InventoryItemPrototypes.
        string costItemName = InventoryItemPrototypes.instance[proto.craftCostItemId].name;
        tooltip._costLabel.text = $"{proto.craftCost} {costItemName}";
        // The cost is shown only when the caller asks for it and the cost is positive.
        tooltip._costLabel.style.display = showCost && proto.craftCost > 0 ? DisplayStyle.Flex : DisplayStyle.None;
        tooltip._descriptionLabel.text = proto.description ?? "";
        // A null description becomes empty text. It is shown only when requested and non-empty.
        tooltip._descriptionLabel.style.display = showDescription && !string.IsNullOrEmpty(proto.description) ? DisplayStyle.Flex : DisplayStyle.None;

        return tooltip;
    }
}
