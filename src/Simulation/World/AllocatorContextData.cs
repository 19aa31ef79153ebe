/// <summary>
/// Each allocator advances its own counter here by ref, e.g. nextNodeId.
/// </summary>
public struct AllocatorContextData {
    public int playerIndex;
    public uint nextPropId;
    public uint nextNodeId;
    public uint nextConnectionPointId;
}
