/*
 * Base for status rows made of a pulsing icon next to a box holding a key label and a value label.
 * Subclasses fill the labels through the protected fields and use SetAccentColor and FlashValue.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class IconStatusRowElement : VisualElement
{
    protected readonly PulseIcon icon;
    protected readonly VisualElement box;
    protected readonly Label keyLabel;
    protected readonly Label valueLabel;

    protected IconStatusRowElement(VectorImage iconImage, VectorImage iconOutlineImage, string iconSizeClass)
    {
        AddToClassList("icon-status-row");

        icon = new PulseIcon(iconImage, iconOutlineImage, iconSizeClass);
        Add(icon);

        box = new VisualElement();
        box.AddToClassList("icon-status-box");
        Add(box);

        keyLabel = new Label();
        keyLabel.AddToClassList("status-key");
        box.Add(keyLabel);

        valueLabel = new Label();
        valueLabel.AddToClassList("status-value");
        box.Add(valueLabel);
    }

    protected void SetAccentColor(Color color)
    {
        box.style.borderRightColor = color;
    }

    protected void FlashValue()
    {
        // Removing the class first and re-adding it a moment later lets a repeated flash start
        // over. The class is then dropped after about one second.
        RemoveFromClassList("flash");
        schedule.Execute(() => AddToClassList("flash")).ExecuteLater(1);
        schedule.Execute(() => RemoveFromClassList("flash")).ExecuteLater(1000);
    }
}
