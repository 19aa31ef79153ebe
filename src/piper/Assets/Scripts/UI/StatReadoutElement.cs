using UnityEngine.UIElements;

// One readout on a ship screen: a title over a value, coloured by its state, marked while it is the readout that matters
public class StatReadoutElement : VisualElement
{
    private readonly Label titleLabel;
    private readonly Label valueLabel;

    public string Value
    {
        get => valueLabel.text;
        set => valueLabel.text = value;
    }

    public StatReadoutElement(string title, string value)
    {
        AddToClassList("stat-readout");

        titleLabel = new Label { text = title };
        titleLabel.AddToClassList("stat-readout-title");
        Add(titleLabel);

        valueLabel = new Label { text = value };
        valueLabel.AddToClassList("stat-readout-value");
        Add(valueLabel);
    }

    public void SetState(StatReadoutState state)
    {
        EnableInClassList("status-warning", state == StatReadoutState.Warning);
        EnableInClassList("status-danger", state == StatReadoutState.Danger);
    }

    public void SetHighlighted(bool highlighted)
    {
        EnableInClassList("stat-readout-highlighted", highlighted);
    }
}
