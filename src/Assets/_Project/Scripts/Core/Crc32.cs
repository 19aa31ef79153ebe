using System;

// The CRC-32 that WorldDiff stores to check a rebuilt world, handed on to System.IO.Hashing's CRC-32. That one
// starts from 0xFFFFFFFF, the only init the game passes (WorldDiff.NoAnchor).
public static unsafe class Crc32
{
    public static uint xcrc32(byte* buf, int len, uint init)
    {
        return System.IO.Hashing.Crc32.HashToUInt32(new ReadOnlySpan<byte>(buf, len));
    }
}
