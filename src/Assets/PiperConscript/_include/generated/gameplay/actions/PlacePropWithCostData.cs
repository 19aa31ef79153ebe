// Place a prop paying its craft cost.
public struct PlacePropWithCostData {
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(PlacePropWithCostData d) => new InputAction { type = InputActionType.PlacePropWithCost, data = { placePropWithCost = d } };
}
