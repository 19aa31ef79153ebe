using UnityEngine;
using UnityEngine.UIElements;

// A tinted vector icon with an outline ring behind it; while pulsing the ring shows (the USS animates .pulsing) to say "this is ready"
public class PulseIcon : VisualElement
{
    private readonly VisualElement ring;

    // The icon itself; callers put overlays (a monogram) inside it
    public VisualElement IconElement { get; }

    public PulseIcon(VectorImage iconImage, VectorImage outlineImage, string sizeClass)
    {
        AddToClassList("pulse-icon");
        AddToClassList(sizeClass);

        ring = new VisualElement();
        ring.AddToClassList("pulse-icon-ring");
        ring.style.backgroundImage = new StyleBackground(outlineImage);
        ring.style.display = DisplayStyle.None;
        Add(ring);

        IconElement = new VisualElement();
        IconElement.AddToClassList("pulse-icon-image");
        IconElement.style.backgroundImage = new StyleBackground(iconImage);
        Add(IconElement);
    }

    public void SetTint(Color tint)
    {
        IconElement.style.unityBackgroundImageTintColor = tint;
    }

    public void SetRingTint(Color tint)
    {
        ring.style.unityBackgroundImageTintColor = tint;
    }

    public void SetPulsing(bool pulsing)
    {
        EnableInClassList("pulsing", pulsing);
        ring.style.display = pulsing ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
