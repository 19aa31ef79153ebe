using System.Runtime.InteropServices;

// PipeTargetNetworkIdentifier's target: a free position or an existing connection point.
[StructLayout(LayoutKind.Explicit)]
public struct PipeTargetNetworkIdentifierUnion {
    [FieldOffset(0)] public Vec3f position;
    [FieldOffset(0)] public ConnectionPointNetworkIdentifier connectionPoint;
}
