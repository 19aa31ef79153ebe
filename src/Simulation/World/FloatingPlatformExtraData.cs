// Floating platform: where it locks, how long it takes, and its control panel. Shares the union with DoorExtraData and must not outgrow it.
public struct FloatingPlatformExtraData {
    public Vec3f lockedPos;
    public float duration;
    public bool platformLocked;
    public bool panelActive;
    public Vec3f panelPos;
    public Vec3f panelRot;
}
