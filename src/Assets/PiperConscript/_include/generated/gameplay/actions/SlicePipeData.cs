// Cut the pipe at point around hitPoint (PipeSlice).
public struct SlicePipeData {
    public ConnectionPointNetworkIdentifier point;
    public Vec3f hitPoint;

    public static implicit operator InputAction(SlicePipeData d) => new InputAction { type = InputActionType.SlicePipe, data = { slicePipe = d } };
}
