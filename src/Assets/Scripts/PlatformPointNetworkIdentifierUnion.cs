using System.Runtime.InteropServices;

// PlatformPointNetworkIdentifier's target: an existing platform or a free position.
[StructLayout(LayoutKind.Explicit)]
public struct PlatformPointNetworkIdentifierUnion {
    [FieldOffset(0)] public PropNetworkIdentifier platform;
    [FieldOffset(0)] public Vec3f position;
}
