/*
 * The constructor builds the icon, a text column with the name over the description, and a status
 * label. The properties and SetItem fill in the first three, and SetActive sets the status wording
 * and classes together.
 */
using UnityEngine.UIElements;

// One upgrade slot in a machine's tooltip: the item it takes, its name and what it does, and whether it is installed
public class UpgradeStatusElement : VisualElement
{
    private readonly IconElement icon;
    private readonly Label nameLabel;
    private readonly Label descLabel;
    private readonly Label statusLabel;

    public string upgradeName
    {
        get => nameLabel.text;
        set => nameLabel.text = value;
    }

    public string upgradeDesc
    {
        get => descLabel.text;
        set => descLabel.text = value;
    }

    public UpgradeStatusElement()
    {
        AddToClassList("upgrade-status");

        icon = new IconElement();
        icon.AddToClassList("icon-16");
        Add(icon);

        // Name and description stack inside their own container, which sits between the icon and
        // the status.
        var text = new VisualElement();
        text.AddToClassList("upgrade-status-text");
        Add(text);

        nameLabel = new Label { name = "name" };
        nameLabel.AddToClassList("hudtext");
        text.Add(nameLabel);

        descLabel = new Label { name = "description" };
        descLabel.AddToClassList("upgrade-status-desc");
        text.Add(descLabel);

        statusLabel = new Label { name = "status" };
        statusLabel.AddToClassList("hudtext");
        Add(statusLabel);
    }

    public void SetItem(InventoryItemPrototypeId itemId)
    {
        icon.SetItem(itemId);
    }

    public void SetActive(bool active)
    {
        // The row's "upgrade-active" class and exactly one of "correct" or "incorrect" on the
        // status follow the flag, so toggling back and forth leaves no stale class.
        statusLabel.text = active ? "Installed" : "Not Installed";
        EnableInClassList("upgrade-active", active);
        statusLabel.EnableInClassList("correct", active);
        statusLabel.EnableInClassList("incorrect", !active);
    }
}
