// Install or remove an upgrade.
public struct SetPropUpgradeSlotData {
    public PropNetworkIdentifier prop;
    /// <summary>
    /// The prop's upgrade slot to change.
    /// </summary>
    public int index;
    /// <summary>
    /// True installs the upgrade in that slot, false removes it.
    /// </summary>
    public bool upgraded;

    public static implicit operator InputAction(SetPropUpgradeSlotData d) => new InputAction { type = InputActionType.SetPropUpgradeSlot, data = { setPropUpgradeSlot = d } };
}
