// Lock a floating platform in place.
public struct LockFloatingPlatformData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(LockFloatingPlatformData d) => new InputAction { type = InputActionType.LockFloatingPlatform, data = { lockFloatingPlatform = d } };
}
