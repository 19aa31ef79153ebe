// Take one part of a multi-part prop.
public struct CollectPartData {
    public PropNetworkIdentifier prop;
    public int partIndex;

    public static implicit operator InputAction(CollectPartData d) => new InputAction { type = InputActionType.CollectPart, data = { collectPart = d } };
}
