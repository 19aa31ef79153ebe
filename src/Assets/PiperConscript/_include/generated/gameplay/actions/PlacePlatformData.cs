// Link two platform points, making platforms where they are free positions.
public struct PlacePlatformData {
    public PlatformPointNetworkIdentifier source;
    public PlatformPointNetworkIdentifier destination;

    public static implicit operator InputAction(PlacePlatformData d) => new InputAction { type = InputActionType.PlacePlatform, data = { placePlatform = d } };
}
