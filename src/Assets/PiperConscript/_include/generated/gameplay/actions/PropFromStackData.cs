// Take amount off a stack as a new stack placed at position.
public struct PropFromStackData {
    public PropNetworkIdentifier sourceStack;
    public byte amount; // 0 counts as 1
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(PropFromStackData d) => new InputAction { type = InputActionType.PropFromStack, data = { propFromStack = d } };
}
