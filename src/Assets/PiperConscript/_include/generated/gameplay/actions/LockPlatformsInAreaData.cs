// Lock every floating platform inside an oriented box (needs Keysmith).
public struct LockPlatformsInAreaData {
    public Vec3f center;
    public Vec3f halfExtents;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(LockPlatformsInAreaData d) => new InputAction { type = InputActionType.LockPlatformsInArea, data = { lockPlatformsInArea = d } };
}
