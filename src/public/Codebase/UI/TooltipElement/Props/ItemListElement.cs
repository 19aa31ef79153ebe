using System.Collections.Generic;
using UnityEngine.UIElements;

// A list of items with their amounts, one ItemNameElement row each (what a refund or a part gives)
public class ItemListElement : VisualElement
{
    public ItemListElement()
    {
        AddToClassList("item-list");
    }

    public void SetItems(IEnumerable<(InventoryItemPrototypeId itemType, int amount)> items)
    {
        Clear();
        foreach (var (itemType, amount) in items)
        {
            var row = new ItemNameElement();
            row.SetItem(itemType, amount, showPower: false);
            Add(row);
        }
    }
}
