// Place a prop paying one of its prototype's item (read back as placePropWithCost).
public struct PlacePropUsingItemData {
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(PlacePropUsingItemData d) => new InputAction { type = InputActionType.PlacePropUsingItem, data = { placePropWithCost = new PlacePropWithCostData { propPrototypeId = d.propPrototypeId, position = d.position, eulerRotation = d.eulerRotation } } };
}
