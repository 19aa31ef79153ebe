// Remove the pipe at point, refunding its Obtainium.
public struct DisconnectPipeData {
    public ConnectionPointNetworkIdentifier point;

    public static implicit operator InputAction(DisconnectPipeData d) => new InputAction { type = InputActionType.DisconnectPipe, data = { disconnectPipe = d } };
}
