// Feed an item maker (StackInputSlot). apply has no insert case: it is served by the maker case, CollectMakerOutput,
// whose PropLogic.tryCollectItems takes a Vending Machine's insert.
public struct InsertMakerInputData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(InsertMakerInputData d) => new InputAction { type = InputActionType.CollectMakerOutput, data = { collectMakerOutput = new CollectMakerOutputData { prop = d.prop } } };
}
