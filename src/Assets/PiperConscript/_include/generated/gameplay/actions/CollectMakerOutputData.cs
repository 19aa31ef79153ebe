// Empty an item maker's store into the inventory.
public struct CollectMakerOutputData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(CollectMakerOutputData d) => new InputAction { type = InputActionType.CollectMakerOutput, data = { collectMakerOutput = d } };
}
