// Put the acting player at a respawn point.
public struct RespawnData {
    public Vec3f respawnPosition;
    public Vec3f respawnRotation;
    public bool wasted; // counts a human wasted

    public static implicit operator InputAction(RespawnData d) => new InputAction { type = InputActionType.Respawn, data = { respawn = d } };
}
