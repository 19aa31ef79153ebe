// Place a prop for free.
public struct PlacePropData {
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;

    /// <summary>
    /// Has the same fields as PlacePropWithCostData; only the type set here makes the placement
    /// free.
    /// </summary>
    public static implicit operator InputAction(PlacePropData d) => new InputAction { type = InputActionType.PlaceProp, data = { placeProp = d } };
}
