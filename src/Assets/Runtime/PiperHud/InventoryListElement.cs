/*
 * Holds inventory rows under a header that shows only while at least one row exists. UpdateElement
 * ticks every row and refreshes the header, and ToggleNames flips title visibility across the
 * rows.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryListElement : VisualElement
{
    private Label header;
    private bool namesDisplayed = true;

    public new class UxmlFactory : UxmlFactory<InventoryListElement> { }

    public InventoryListElement()
    {
        header = new Label { text = "INVENTORY" };
        header.AddToClassList("inventory-header");
        header.style.display = DisplayStyle.None;
        Add(header);
    }

    public void ResetElement()
    {
        // Removes only the rows. The header stays and keeps its current display until the next
        // UpdateElement.
        var items = this.Query<InventoryItemElement>().Build();
        foreach (var i in items)
        {
            Remove(i);
        }
    }

    public void UpdateElement()
    {
        var items = this.Query<InventoryItemElement>().Build();
        var anyItems = false;
        foreach (var i in items)
        {
            i.UpdateItem();
            anyItems = true;
        }
        header.style.display = anyItems ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void ToggleNames()
    {
        // Only rows present at this moment are changed.
        namesDisplayed = !namesDisplayed;
        var items = this.Query<InventoryItemElement>().Build();
        foreach (var i in items)
        {
            i.SetNameVisibility(namesDisplayed);
        }
    }
}
