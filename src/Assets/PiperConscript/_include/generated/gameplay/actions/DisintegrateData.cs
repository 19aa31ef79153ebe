// Break junk or salvage down into items.
public struct DisintegrateData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(DisintegrateData d) => new InputAction { type = InputActionType.Disintegrate, data = { disintegrate = d } };
}
