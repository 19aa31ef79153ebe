// Four uints, laid out as a GPU uint4 (per-instance ids and colours, read back for picking).
public struct Vec4u {
    public uint x, y, z, w;
}
