// Move a prop; its pipes come off.
public struct MovePropData {
    public PropNetworkIdentifier prop;
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(MovePropData d) => new InputAction { type = InputActionType.MoveProp, data = { moveProp = d } };
}
