using UnityEngine;
using UnityEngine.UIElements;

// The HUD's "where am I": the area's name over the sub-area's, shown when the player enters one, then faded out
public class LocationDisplayElement : VisualElement
{
    private const float HoldSeconds = 4f;
    private const float FadeSeconds = 1f;

    private readonly Label locationLabel;
    private readonly Label subLocationLabel;
    private float shownAt;

    // A new area has no sub-area until one is entered
    public string location
    {
        get => locationLabel.text;
        set
        {
            locationLabel.text = value;
            subLocationLabel.text = "";
            Show();
        }
    }

    public string subLocation
    {
        get => subLocationLabel.text;
        set
        {
            subLocationLabel.text = value;
            Show();
        }
    }

    public LocationDisplayElement()
    {
        AddToClassList("location-display");
        pickingMode = PickingMode.Ignore;

        locationLabel = new Label { name = "location" };
        locationLabel.AddToClassList("location-name");
        Add(locationLabel);

        subLocationLabel = new Label { name = "sub-location" };
        subLocationLabel.AddToClassList("sub-location-name");
        Add(subLocationLabel);

        visible = false;
    }

    private void Show()
    {
        shownAt = Time.time;
        style.opacity = 1f;
        visible = true;
    }

    // Fades the names out once they have been up for a while
    public void UpdateElement()
    {
        if (!visible) return;
        float alpha = Mathf.Clamp01((shownAt + HoldSeconds + FadeSeconds - Time.time) / FadeSeconds);
        style.opacity = alpha;
        visible = alpha > 0f;
    }
}
