// Put a prop onto a stack.
public struct PropToStackData {
    public PropNetworkIdentifier sourceProp;
    public PropNetworkIdentifier targetStack;

    public static implicit operator InputAction(PropToStackData d) => new InputAction { type = InputActionType.PropToStack, data = { propToStack = d } };
}
