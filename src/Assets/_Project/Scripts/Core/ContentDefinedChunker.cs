using System.Collections.Generic;

/// <summary>
/// Content-defined chunking (a gear rolling hash): a chunk ends where the hash of the bytes just before it
/// matches a mask, so chunk boundaries follow the content and an edit only moves the chunks around it.
/// Chunks are MinSize..MaxSize bytes long, about AverageSize on average. Deterministic for the same bytes.
/// </summary>
public static unsafe class ContentDefinedChunker
{
    public const int MinSize = 64, AverageSize = 256, MaxSize = 1024;
    const ulong Mask = (ulong)(AverageSize - 1) << 56; // a boundary where the top bits (the last 64 bytes) are zero

    static readonly ulong[] gear = makeGear();

    static ulong[] makeGear()
    {
        var table = new ulong[256];
        ulong state = 0x9E3779B97F4A7C15ul;
        for (int i = 0; i < 256; i++)
        {
            // splitmix64
            state += 0x9E3779B97F4A7C15ul;
            ulong z = state;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ul;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBul;
            table[i] = z ^ (z >> 31);
        }
        return table;
    }

    public static void split(byte* data, int length, List<ContentDefinedChunkRef> outChunks)
    {
        outChunks.Clear();
        int start = 0;
        while (start < length)
        {
            int end = nextBoundary(data, start, length);
            outChunks.Add(new ContentDefinedChunkRef { offset = start, length = end - start });
            start = end;
        }
    }

    static int nextBoundary(byte* data, int start, int length)
    {
        int limit = System.Math.Min(length, start + MaxSize);
        if (limit - start <= MinSize) return limit;
        ulong hash = 0;
        for (int i = start; i < limit; i++)
        {
            hash = (hash << 1) + gear[data[i]];
            if (i + 1 - start >= MinSize && (hash & Mask) == 0) return i + 1;
        }
        return limit;
    }
}
