// Move amount from one stack onto another.
public struct StackToStackData {
    public PropNetworkIdentifier sourceStack;
    public PropNetworkIdentifier targetStack;
    public byte amount; // 0 counts as 1

    public static implicit operator InputAction(StackToStackData d) => new InputAction { type = InputActionType.StackToStack, data = { stackToStack = d } };
}
