// Switch on a light bridge controller the player has access to.
public struct ActivateLightBridgeData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(ActivateLightBridgeData d) => new InputAction { type = InputActionType.ActivateLightBridge, data = { activateLightBridge = d } };
}
