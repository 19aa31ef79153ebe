// Lay a pipe between two targets, paying Obtainium for its length.
public struct PlacePipeData {
    public PipeTargetNetworkIdentifier from;
    public PipeTargetNetworkIdentifier to;

    public static implicit operator InputAction(PlacePipeData d) => new InputAction { type = InputActionType.PlacePipe, data = { placePipe = d } };
}
