// Place a prop spanning two points (connector rack, portable workshop).
public struct PlaceTwoPointPropData {
    public PropPrototypeId propPrototypeId;
    public byte count;
    public Vec3f position;
    public Vec3f farPosition;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(PlaceTwoPointPropData d) => new InputAction { type = InputActionType.PlaceTwoPointProp, data = { placeTwoPointProp = d } };
}
