/*
 * Builds its icon, name and status children once, and SetItem and SetStatus refill them in place,
 * so one row can be reused.
 */
using UnityEngine.UIElements;

// A row saying the player needs an item: its icon, "N Name", and a status ("2/3", "OK", "MISSING") marked correct or not
public class ItemNeedElement : VisualElement
{
    private readonly IconElement icon;
    private readonly Label nameLabel;
    private readonly Label statusLabel;

    public ItemNeedElement()
    {
        AddToClassList("item-need");

        icon = new IconElement();
        icon.AddToClassList("icon-16");
        Add(icon);

        nameLabel = new Label { name = "name" };
        Add(nameLabel);

        statusLabel = new Label { name = "status" };
        Add(statusLabel);
    }

    public void SetItem(InventoryItemPrototypeId itemId, int quantity)
    {
        icon.SetItem(itemId);
        // The name comes from InventoryItemPrototypes; quantity 3 of Kit reads "3 Kit".
        nameLabel.text = $"{quantity} {InventoryItemPrototypes.instance[itemId].name}";
    }

    public void SetStatus(string status, bool correct)
    {
        statusLabel.text = status;
        // The row and its status label each get exactly one of "correct" or "incorrect", so
        // repeated calls never leave both classes set.
        foreach (VisualElement element in new VisualElement[] { this, statusLabel })
        {
            element.EnableInClassList("correct", correct);
            element.EnableInClassList("incorrect", !correct);
        }
    }
}
