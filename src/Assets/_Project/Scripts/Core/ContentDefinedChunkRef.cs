// One chunk found by ContentDefinedChunker: a byte range of the buffer that was split.
public struct ContentDefinedChunkRef
{
    public int offset;
    public int length;
}
