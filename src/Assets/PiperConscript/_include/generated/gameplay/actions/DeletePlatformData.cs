// Remove a platform segment, and neighbours it leaves unlinked.
public struct DeletePlatformData {
    public PropNetworkIdentifier platform;

    public static implicit operator InputAction(DeletePlatformData d) => new InputAction { type = InputActionType.DeletePlatform, data = { deletePlatform = d } };
}
