// Start the end of the game.
public struct StartEndSequenceData {
    public static implicit operator InputAction(StartEndSequenceData d) => new InputAction { type = InputActionType.StartEndSequence };
}
