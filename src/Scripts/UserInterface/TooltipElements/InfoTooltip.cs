/*
 * Builds a plain tooltip with a heading in its own tooltip-heading-row and a description label
 * beneath it. Create fills both once from the strings it is given.
 */
using UnityEngine.UIElements;

public class InfoTooltip : TooltipElement
{
    private readonly Label _headingLabel;
    private readonly Label _descriptionLabel;

    public InfoTooltip()
    {
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");

        _headingLabel = new Label { name = "heading" };
        _headingLabel.AddToClassList("hudtext-large");
        headingRow.Add(_headingLabel);

        Add(headingRow);

        _descriptionLabel = new Label { name = "description" };
        _descriptionLabel.AddToClassList("hudtext");
        Add(_descriptionLabel);
    }

    public static InfoTooltip Create(string heading, string description)
    {
        var tooltip = new InfoTooltip();
        tooltip._headingLabel.text = heading;
        tooltip._descriptionLabel.text = description;
        return tooltip;
    }
}
