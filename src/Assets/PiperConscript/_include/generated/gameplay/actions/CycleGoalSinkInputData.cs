// Make a goal sink ask for the next of Constants.goalSinkNodeFluidTypes.
public struct CycleGoalSinkInputData {
    public PropNetworkIdentifier goalSink;

    public static implicit operator InputAction(CycleGoalSinkInputData d) => new InputAction { type = InputActionType.CycleGoalSinkInput, data = { cycleGoalSinkInput = d } };
}
