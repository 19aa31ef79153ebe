// Place a copy of a prop with its upgrades, paying for all.
public struct PlacePropCopyData {
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
    public byte upgradeMask; // upgrade slots 0..7 to install too

    public static implicit operator InputAction(PlacePropCopyData d) => new InputAction { type = InputActionType.PlacePropCopy, data = { placePropCopy = d } };
}
