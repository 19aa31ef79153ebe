/*
 * Builds an item tooltip with the item's name, an ITEM subtitle, the item's icon beside the
 * heading, and a description below. Create fills all of these once from the item's prototype.
 */
using System;
using UnityEngine.UIElements;

public class ItemInfoTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly Label _descriptionLabel;
    private readonly IconElement _icon;

    public ItemInfoTooltip()
    {
        var topRow = new VisualElement();
        topRow.AddToClassList("tooltip-top-row");

        var headingCol = new VisualElement();
        headingCol.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingCol.Add(_nameLabel);

        var typeLabel = new Label { text = "ITEM" };
        typeLabel.AddToClassList("tooltip-subtitle");
        headingCol.Add(typeLabel);

        topRow.Add(headingCol);

        _icon = new IconElement();
        _icon.AddToClassList("tooltip-header-icon");
        topRow.Add(_icon);

        Add(topRow);

        _descriptionLabel = new Label { name = "description" };
        _descriptionLabel.AddToClassList("hudtext");
        Add(_descriptionLabel);
    }

    public static ItemInfoTooltip Create(InventoryItemPrototypeId itemId)
    {
        var tooltip = new ItemInfoTooltip();
        InventoryItemPrototype proto = InventoryItemPrototypes.instance[itemId];
        tooltip._nameLabel.text = proto.name;
        tooltip._icon.SetItem(itemId);
        tooltip._descriptionLabel.text = proto.description;
        // An item whose description is null or empty gets no description line at all.
        // DisplayStyle.None takes the label out of the layout.
        tooltip._descriptionLabel.style.display = String.IsNullOrEmpty(proto.description)
            ? DisplayStyle.None
            : DisplayStyle.Flex;
        return tooltip;
    }
}
