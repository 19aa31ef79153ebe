// Remove the whole run of pipes through intermediate spheres that the pipe at point belongs to.
public struct DeletePipeRunData {
    public ConnectionPointNetworkIdentifier point;

    public static implicit operator InputAction(DeletePipeRunData d) => new InputAction { type = InputActionType.DeletePipeRun, data = { deletePipeRun = d } };
}
