// Ask for one Obtainium.
public struct RequestFishData {
    public static implicit operator InputAction(RequestFishData d) => new InputAction { type = InputActionType.RequestFish };
}
