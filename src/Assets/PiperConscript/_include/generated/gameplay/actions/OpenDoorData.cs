// Open a door the player has access (and the required item) for.
public struct OpenDoorData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(OpenDoorData d) => new InputAction { type = InputActionType.OpenDoor, data = { openDoor = d } };
}
