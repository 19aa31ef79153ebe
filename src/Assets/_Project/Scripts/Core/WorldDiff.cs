using Standart.Hash.xxHash;
using System;
using System.Collections.Generic;

/// <summary>
/// Binary diff for world save data based on content-defined chunking.
///
/// The new world is split into chunks; each chunk is hashed (xxHash64) and looked up in the
/// anchor world's chunk index. Chunks whose bytes match an anchor chunk exactly become Copy
/// instructions, everything else is gathered into Literal runs.
///
/// The encoded format is little-endian: [anchorId u32][newId u32][newWorldSize u32]
/// [crc32 of reconstructed world u32], then a sequence of instructions: Copy (tag 0x00, then
/// sourceOffset u32, length u32) or Literal (tag 0x01, then length u32, then the raw bytes).
/// </summary>
public static class WorldDiff
{
    /// <summary>
    /// Also used as the CRC seed in both encode and decode; the two must stay the same.
    /// </summary>
    public const uint NoAnchor = 0xFFFFFFFF;
    public const byte TagCopy = 0, TagLiteral = 1;
    public const int HeaderSize = 16; // anchorId, newId, newWorldSize, crc32 — all u32 little-endian

    /// <summary>
    /// Encode newBytes as a diff relative to anchorBytes. If anchorId == NoAnchor, or anchorBytes
    /// or anchorIndex is null, falls back to a single Literal containing all of newBytes.
    /// </summary>
    public static unsafe byte[] encode(uint anchorId, byte[] anchorBytes, Dictionary<ulong, ContentDefinedChunkRef> anchorIndex, uint newId, byte[] newBytes, List<ContentDefinedChunkRef> newScratchChunks)
    {
        uint newCrc;
        fixed (byte* ptr = newBytes)
        {
            newCrc = Crc32.xcrc32(ptr, newBytes.Length, NoAnchor);
        }
        // Capacity is capped at 4096 so a large world doesn't preallocate its full size; the list
        // grows as needed.
        List<byte> output = new List<byte>(Math.Min(newBytes.Length, 4096));
        writeU32(output, anchorId);
        writeU32(output, newId);
        writeU32(output, (uint)newBytes.Length);
        writeU32(output, newCrc);
        SUtil.DebugAssert(output.Count == HeaderSize);

        if (anchorId == NoAnchor || anchorBytes == null || anchorIndex == null)
        {
            // No anchor available: just embed the whole new world as a single literal.
            writeLiteral(output, newBytes, 0, newBytes.Length);
            return output.ToArray();
        }

        fixed (byte* newPtr = newBytes)
        fixed (byte* anchorPtr = anchorBytes)
        {
            // The chunks must tile newBytes in order. A pending literal spans from the start of
            // its first chunk to the end of its last.
            ContentDefinedChunker.split(newPtr, newBytes.Length, newScratchChunks);

            int literalStart = -1;
            int literalEnd = -1;
            for (int i = 0; i < newScratchChunks.Count; i++)
            {
                ContentDefinedChunkRef candidate = newScratchChunks[i];
                // anchorIndex keys must come from the same xxHash64 with seed 0, or lookups never
                // hit.
                ulong hash = xxHash64.ComputeHash(newPtr + candidate.offset, candidate.length, 0);
                ContentDefinedChunkRef inA;
                // A hash hit alone is not taken as a match; the bytes are compared so a collision
                // cannot produce a wrong Copy.
                if (anchorIndex.TryGetValue(hash, out inA) && chunksEqual(anchorPtr, inA, newPtr, candidate))
                {
                    // Full chunk match: Copy from anchor, flushing any pending literal first.
                    if (literalStart != -1)
                    {
                        writeLiteral(output, newBytes, literalStart, literalEnd - literalStart);
                        literalStart = -1;
                    }
                    // A Copy stores only its anchor position. Decode writes it at the current
                    // output position, so instruction order is the new world's byte order.
                    output.Add(TagCopy);
                    writeU32(output, (uint)inA.offset);
                    writeU32(output, (uint)inA.length);
                }
                else
                {
                    // No matching anchor chunk: extend the pending literal with this chunk.
                    if (literalStart == -1)
                    {
                        literalStart = candidate.offset;
                    }
                    literalEnd = candidate.offset + candidate.length;
                }
            }
            if (literalStart != -1)
            {
                writeLiteral(output, newBytes, literalStart, literalEnd - literalStart);
            }
        }

        return output.ToArray();
    }

    /// <summary>
    /// Unequal lengths never match, and checking them first keeps memcmp from reading past the
    /// shorter chunk.
    /// </summary>
    static unsafe bool chunksEqual(byte* baseA, ContentDefinedChunkRef chunkA, byte* baseB, ContentDefinedChunkRef chunkB)
    {
        if (chunkA.length != chunkB.length) return false;
        return NativeFuncs.memcmp((IntPtr)(baseA + chunkA.offset), (IntPtr)(baseB + chunkB.offset), (UIntPtr)(ulong)chunkA.length) == 0;
    }

    /// <summary>
    /// anchorBytes is the exact full world bytes the diff was encoded against, or null when its
    /// anchorId == NoAnchor (the diff is just one Literal of the whole new world).
    /// </summary>
    public static unsafe byte[] decode(byte[] diff, byte[] anchorBytes, out uint newId)
    {
        SUtil.ReleaseAssert(diff.Length >= HeaderSize);
        uint anchorId = readU32(diff, 0);
        newId = readU32(diff, 4);
        uint newWorldSize = readU32(diff, 8);
        uint expectedCrc = readU32(diff, 12);
        // The header's anchorId and whether anchorBytes was passed must agree.
        SUtil.ReleaseAssert(anchorId == NoAnchor && anchorBytes == null || anchorId != NoAnchor && anchorBytes != null);

        // Walk the instructions once to check that they stay inside the diff and the anchor and
        // describe exactly newWorldSize bytes before the result buffer is allocated.
        long describedSize = 0;
        int scan = HeaderSize;
        while (scan < diff.Length)
        {
            byte tag = diff[scan++];
            if (tag == TagCopy)
            {
                SUtil.ReleaseAssert(anchorBytes != null && (long)scan + 8 <= diff.Length);
                uint srcOffset = readU32(diff, scan);
                uint length = readU32(diff, scan + 4);
                scan += 8;
                SUtil.ReleaseAssert((ulong)srcOffset + length <= (ulong)anchorBytes.Length);
                describedSize += length;
            }
            else if (tag == TagLiteral)
            {
                SUtil.ReleaseAssert((long)scan + 4 <= diff.Length);
                uint length = readU32(diff, scan); scan += 4;
                SUtil.ReleaseAssert((long)scan + length <= diff.Length);
                describedSize += length;
                // The cast cannot overflow, because length was just checked against diff.Length.
                scan += (int)length;
            }
            else
            {
                SUtil.ReleaseAssert(false);
            }
            // Checked after every instruction so oversized lengths stop early. describedSize is a
            // long, so adding u32 lengths cannot wrap.
            SUtil.ReleaseAssert(describedSize <= newWorldSize);
        }
        // The limit is int.MaxValue because the result array is int-indexed.
        SUtil.ReleaseAssert(describedSize == newWorldSize && newWorldSize <= int.MaxValue);

        byte[] result = new byte[(int)newWorldSize];
        int offset = HeaderSize;
        int resultOffset = 0;
        while (offset < diff.Length)
        {
            byte tag = diff[offset++];
            if (tag == TagCopy)
            {
                uint srcOffset = readU32(diff, offset); offset += 4;
                uint length = readU32(diff, offset); offset += 4;
                SUtil.ReleaseAssert((ulong)srcOffset + length <= (ulong)anchorBytes.Length);
                SUtil.ReleaseAssert(resultOffset + length <= (long)(ulong)newWorldSize);
                Buffer.BlockCopy(anchorBytes, (int)srcOffset, result, resultOffset, (int)length);
                resultOffset += (int)length;
            }
            else if (tag == TagLiteral)
            {
                uint length = readU32(diff, offset); offset += 4;
                SUtil.ReleaseAssert(offset + length <= diff.Length);
                SUtil.ReleaseAssert(resultOffset + length <= (long)(ulong)newWorldSize);
                Buffer.BlockCopy(diff, offset, result, resultOffset, (int)length);
                offset += (int)length;
                resultOffset += (int)length;
            }
            else
            {
                SUtil.ReleaseAssert(false);
            }
        }
        SUtil.ReleaseAssert(resultOffset == newWorldSize);

        uint actualCrc;
        fixed (byte* ptr = result)
        {
            actualCrc = Crc32.xcrc32(ptr, result.Length, NoAnchor);
        }
        // A mismatch means the anchor bytes differ from those the diff was encoded against, or the
        // diff is corrupt.
        SUtil.ReleaseAssert(actualCrc == expectedCrc);
        return result;
    }

    /// <summary>
    /// Reads only the anchor id, so the caller can fetch the anchor bytes before calling decode.
    /// </summary>
    public static uint peekAnchorId(byte[] diff)
    {
        SUtil.ReleaseAssert(diff.Length >= 4);
        return readU32(diff, 0);
    }

    /// <summary>
    /// Writes little-endian: 0x01020304 is written as 04 03 02 01.
    /// </summary>
    static void writeU32(List<byte> output, uint value)
    {
        output.Add((byte)value);
        output.Add((byte)(value >> 8));
        output.Add((byte)(value >> 16));
        output.Add((byte)(value >> 24));
    }

    static uint readU32(byte[] buf, int offset)
    {
        // The shift by 24 can give a negative int; the uint cast restores the bit pattern.
        return (uint)(buf[offset] | (buf[offset + 1] << 8) | (buf[offset + 2] << 16) | (buf[offset + 3] << 24));
    }

    static void writeLiteral(List<byte> output, byte[] src, int srcOffset, int length)
    {
        output.Add(TagLiteral);
        writeU32(output, (uint)length);
        for (int i = 0; i < length; i++)
        {
            output.Add(src[srcOffset + i]);
        }
    }
}
