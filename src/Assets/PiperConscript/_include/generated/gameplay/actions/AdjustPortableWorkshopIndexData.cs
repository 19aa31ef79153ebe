// Step a portable workshop's shown page by delta.
public struct AdjustPortableWorkshopIndexData {
    public PropNetworkIdentifier prop;
    public int delta;

    public static implicit operator InputAction(AdjustPortableWorkshopIndexData d) => new InputAction { type = InputActionType.AdjustPortableWorkshopIndex, data = { adjustPortableWorkshopIndex = d } };
}
