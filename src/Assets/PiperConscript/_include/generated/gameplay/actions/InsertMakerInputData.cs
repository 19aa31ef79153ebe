// Feed an item maker (StackInputSlot). apply has no insert case: it is served by the maker case, CollectMakerOutput.
public struct InsertMakerInputData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(InsertMakerInputData d) => new InputAction { type = InputActionType.CollectMakerOutput, data = { collectMakerOutput = new CollectMakerOutputData { prop = d.prop } } };
}
