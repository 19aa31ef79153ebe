// First field of every slab-allocated struct (Prop, Node, ConnectionPoint): the slab allocator reads it at offset 0.
// index is the 1-based slot (0 is never used, so a handle with v == 0 is Null).
public struct SlabHeader {
    public bool allocated;
    public int index;
    public uint _playerIndexAndGeneration;
    public int playerIndex => RealHandle.playerIndexOf(_playerIndexAndGeneration);
    public uint perPlayerGeneration => RealHandle.generationOf(_playerIndexAndGeneration);
}
