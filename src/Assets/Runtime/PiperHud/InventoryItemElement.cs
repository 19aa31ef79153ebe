/*
 * Shows one inventory row with a 16-step gradient backdrop, an item icon, a quantity label and a
 * title label. Setting quantity marks the row with an up or down class. UpdateItem, called
 * repeatedly from outside, removes that mark once changeTime seconds have passed.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryItemElement : VisualElement
{
    private int oldValue = 0;
    private float lastChangedTime = 0.0f;
    const float changeTime = 0.95f;
    private readonly IconElement icon;

    public new class UxmlFactory : UxmlFactory<InventoryItemElement> { }

    public InventoryItemPrototypeId itemId {
        set => icon.SetItem(value);
    }

    public int quantity
    {
        // Reads back the first Label in the subtree, which is the count, because the gradient and
        // icon hold no labels. The title is at index 1, so the order in which labels are added
        // matters.
        get => int.Parse(this.Query<Label>().First().text);
        set => SetValue(value);
    }

    public string title
    {
        get => this.Query<Label>().AtIndex(1).text;
        set => this.Query<Label>().AtIndex(1).text = value;
    }

    public InventoryItemElement()
    {
        var gradient = new VisualElement();
        gradient.AddToClassList("inventory-gradient");
        for (int i = 0; i < 16; i++)
        {
            var step = new VisualElement();
            step.AddToClassList("gradient-step");
            step.AddToClassList($"gradient-step-{i + 1}");
            gradient.Add(step);
        }
        Add(gradient);

        icon = new IconElement { name = "icon" };
        icon.AddToClassList("icon-16");
        Add(icon);

        Label quantity = new Label { name = "count", text = "0" };
        Add(quantity);

        Label title = new Label { name = "title" };
        Add(title);
    }

    private void SetValue(int newValue)
    {
        var quantityLabel = this.Query<Label>().First();
        // oldValue starts at 0, so the first quantity above zero counts as an increase. An equal
        // value leaves the classes and the timer as they are.
        if (newValue > oldValue)
        {
            AddToClassList("up");
            RemoveFromClassList("down");
            lastChangedTime = Time.time;
        }
        if (newValue < oldValue)
        {
            AddToClassList("down");
            RemoveFromClassList("up");
            lastChangedTime = Time.time;
        }
        oldValue = newValue;
        quantityLabel.text = newValue.ToString();
    }

    public void UpdateItem()
    {
        // A value of -1 means no change is pending. A change at time 10.0 is cleared by the first
        // call after 10.95.
        if (lastChangedTime > -1f && Time.time > lastChangedTime + changeTime)
        {
            RemoveFromClassList("up");
            RemoveFromClassList("down");
            lastChangedTime = -1f;
        }
    }

    public void SetNameVisibility(bool state)
    {
        this.Query<Label>().AtIndex(1).style.display = new StyleEnum<DisplayStyle>(state
            ? DisplayStyle.Flex
            : DisplayStyle.None);
    }

    public void SlideIn()
    {
        AddToClassList("offscreen");
        // Removing the class 50 ms later, once the offscreen state has applied, lets any
        // stylesheet transition run from that state.
        schedule.Execute(() => RemoveFromClassList("offscreen")).StartingIn(50);
    }
}
