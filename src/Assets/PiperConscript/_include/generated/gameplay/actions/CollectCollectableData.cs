// Take a collectable into the inventory (if its research is unlocked); the prop goes.
public struct CollectCollectableData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(CollectCollectableData d) => new InputAction { type = InputActionType.CollectCollectable, data = { collectCollectable = d } };
}
