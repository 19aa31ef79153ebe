// Claim the substrates ready at the Substrate Maker.
public struct CollectSubstrateData {
    public static implicit operator InputAction(CollectSubstrateData d) => new InputAction { type = InputActionType.CollectSubstrate };
}
