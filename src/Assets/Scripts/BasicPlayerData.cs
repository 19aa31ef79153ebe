// What other machines see of a player each tick: who, where, looking where, and its pose.
public struct BasicPlayerData {
    public NetUid id;
    public Vec3f position;
    public Vec3f rotation; // Euler degrees of the camera
    public bool isCrouching;
    public bool isGrounded;
}
