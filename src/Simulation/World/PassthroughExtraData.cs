// Pipe pass-through: where its far port is and which way it faces.
public struct PassthroughExtraData {
    public Vec3f farPos;
    public Vec3f farForward;
}
