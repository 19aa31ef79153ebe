/*
 * Builds the amount, icon, name and power swatch once, in that order. SetItem looks the item up in
 * InventoryItemPrototypes and refills all four, so one element can be reused for another item.
 */
using UnityEngine.UIElements;

// "N [icon] Name" for an item; the power indicator, a swatch in the item's colour, shows only where items are colour-keyed
public class ItemNameElement : VisualElement
{
    private readonly Label amountLabel;
    private readonly IconElement icon;
    private readonly Label nameLabel;
    private readonly VisualElement powerIndicator;

    public ItemNameElement()
    {
        AddToClassList("item-name-element");

        amountLabel = new Label { name = "amount" };
        Add(amountLabel);

        icon = new IconElement();
        icon.AddToClassList("icon-16");
        Add(icon);

        nameLabel = new Label { name = "name" };
        Add(nameLabel);

        powerIndicator = new VisualElement { name = "power" };
        powerIndicator.AddToClassList("item-name-power");
        Add(powerIndicator);
    }

    public void SetItem(InventoryItemPrototypeId itemId, int amount, bool showPower)
    {
        InventoryItemPrototype proto = InventoryItemPrototypes.instance[itemId];
        amountLabel.text = amount.ToString();
        icon.SetItem(itemId);
        nameLabel.text = proto.name;
        // The swatch gets the item's colour even when showPower hides it.
        powerIndicator.style.backgroundColor = proto.color;
        // None takes the swatch out of the layout rather than leaving a blank gap.
        powerIndicator.style.display = showPower ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
