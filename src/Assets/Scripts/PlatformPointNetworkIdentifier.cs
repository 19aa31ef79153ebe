using UnityEngine;

// One end of a platform span: an existing platform, or a position where a new one is made (grounded: standing on a surface).
// INVALID names nothing; its position is Utils.INVALID_VECTOR3.
public unsafe struct PlatformPointNetworkIdentifier {
    public bool isPlatform;
    public bool grounded;
    public PlatformPointNetworkIdentifierUnion u;

    public static readonly PlatformPointNetworkIdentifier INVALID = new PlatformPointNetworkIdentifier(Utils.INVALID_VECTOR3, false);

    public PlatformPointNetworkIdentifier(Prop* platform) {
        this = default;
        isPlatform = true;
        grounded = platform->data.platform.grounded;
        u.platform = new PropNetworkIdentifier(platform);
    }

    public PlatformPointNetworkIdentifier(Vector3 position, bool grounded) {
        this = default;
        this.grounded = grounded;
        u.position = position;
    }

    public bool isInvalid() => !isPlatform && u.position.Equals((Vec3f)Utils.INVALID_VECTOR3);

    // The point's position; Utils.INVALID_VECTOR3 when invalid or when its platform is gone.
    public Vec3f getPosition(World world) {
        if (!isPlatform) return u.position;
        Prop* platform = u.platform.tryGet(world);
        return platform != null ? platform->position : (Vec3f)Utils.INVALID_VECTOR3;
    }
}
