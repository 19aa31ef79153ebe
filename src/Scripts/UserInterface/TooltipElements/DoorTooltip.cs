/*
 * Builds a door tooltip with an ACCESS GRANTED or ACCESS DENIED label and optional rows for a
 * sector access level and a required item. Build creates only the rows that the door's data asks
 * for. Create then checks those needs against the world, while CreatePreview applies the given
 * results directly. Update checks the world again for a tooltip already built.
 */
using UnityEngine.UIElements;

public class DoorTooltip : TooltipElement
{
    private Label _statusLabel;
    private AccessNeedElement _accessNeed;
    private ItemNeedElement _itemNeed;

    /// <summary>
    /// The constructor is private, so instances come only through Build.
    /// </summary>
    private DoorTooltip()
    {
    }

    public static DoorTooltip Create(PropHandle propHandle)
    {
        unsafe
        {
            var prop = propHandle.p;
            DoorExtraData data = (*prop).data.door;
            var tooltip = Build(data.sector, data.accessLevel, data.requiredItem);
            tooltip.UpdateState(propHandle);
            return tooltip;
        }
    }

    /// <summary>
    /// Preview tooltip showing specific status (e.g. locked vs granted) without game state.
    /// </summary>
    public static DoorTooltip CreatePreview(SectorId sector, int accessLevel, InventoryItemPrototypeId requiredItem, bool accessOk, bool itemOk)
    {
        var tooltip = Build(sector, accessLevel, requiredItem);
        tooltip.ApplyState(accessOk, itemOk);
        return tooltip;
    }

    private static DoorTooltip Build(SectorId sector, int accessLevel, InventoryItemPrototypeId requiredItem)
    {
        var tooltip = new DoorTooltip();
        tooltip.AddToClassList("door-info");

        tooltip._statusLabel = new Label();
        tooltip.Add(tooltip._statusLabel);

        // An access row needs both a real sector and a level above 0. An item row needs any item
        // other than None.
        bool hasAccess = sector != SectorId.None && accessLevel > 0;
        bool hasItem = requiredItem != InventoryItemPrototypeId.None;

        if (hasAccess)
        {
            tooltip._accessNeed = new AccessNeedElement();
            tooltip._accessNeed.SetAccess(sector, accessLevel);
            tooltip.Add(tooltip._accessNeed);
        }

        if (hasItem)
        {
            tooltip._itemNeed = new ItemNeedElement();
            tooltip._itemNeed.SetItem(requiredItem, 1);
            tooltip.Add(tooltip._itemNeed);
        }

        return tooltip;
    }

    public void Update(PropHandle propHandle)
    {
        UpdateState(propHandle);
    }

    private unsafe void UpdateState(PropHandle propHandle)
    {
        DoorExtraData data = (*propHandle.p).data.door;

        // A need with no row counts as met, so a door with neither row is always granted. The item
        // need is met by holding at least one of the item.
        bool accessOk = _accessNeed == null || data.hasSufficientAccess(PiperMain.p.game.world);
        bool itemOk = _itemNeed == null || PiperMain.p.game.world.data.inventory.getCount(data.requiredItem) > 0;

        ApplyState(accessOk, itemOk);
    }

    private void ApplyState(bool accessOk, bool itemOk)
    {
        bool granted = accessOk && itemOk;

        // The granted state sets classes on both the element and the label, and each row's status
        // text and flag.
        EnableInClassList("door-granted", granted);
        _statusLabel.EnableInClassList("door-locked-label", !granted);
        _statusLabel.EnableInClassList("door-granted-label", granted);
        _statusLabel.text = granted ? "ACCESS GRANTED" : "ACCESS DENIED";

        _accessNeed?.SetStatus(accessOk ? "UNLOCKED" : "LOCKED", accessOk);
        _itemNeed?.SetStatus(itemOk ? "OK" : "MISSING", itemOk);
    }
}
