/*
 * Rebuilds a packet from chunks that each start with a PacketChunkHeader: chunk index 0 sizes a
 * slot array from chunkCount and records the packet index, later chunks fill their slots, and
 * tryPopReassembled joins the payloads once all slots are filled. Only one packet is assembled at
 * a time.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class ReassemblyBuffer {
    public class ReassembledPacketData {
        public byte[] data;
        public UInt32 packetIndex;
    }

    UInt32 currentPacketIndex;
    PacketChunk[] parts;

    /* takes one chunk of a packet: a first chunk starts a new packet, dropping an unfinished one */
    public void addChunk(PacketChunk chunk) {
        PacketChunkHeader header = MemoryMarshal.Read<PacketChunkHeader>(chunk.bytes);
        if (header.chunkIndex == 0) {
            parts = new PacketChunk[header.chunkCount];
            currentPacketIndex = header.packetIndex;
        } else if (parts == null || header.packetIndex != currentPacketIndex || header.chunkCount != parts.Length) {
            return; // the rest of a packet whose first chunk was missed
        }
        parts[header.chunkIndex] = chunk;
    }

    /// <summary>
    /// Returns null until every slot holds a chunk, then copies each chunk's bytes after its header
    /// in chunk order: three 100-byte chunks with an H-byte header give 300 − 3H bytes. Clearing
    /// parts makes each packet come out once.
    /// </summary>
    public ReassembledPacketData tryPopReassembled() {
        if (parts == null) return null;
        
        Int32 size = 0;

        foreach (PacketChunk p in parts) {
            if (p == null) return null;
            size += p.length - Marshal.SizeOf<PacketChunkHeader>();
        }

        byte[] buffer = new byte[size];

        Int32 index = 0;
        foreach (PacketChunk p in parts) {
            Span<byte> src = p.bytes.Slice(Marshal.SizeOf<PacketChunkHeader>());
            Span<byte> dest = new Span<byte>(buffer, index, src.Length);
            src.CopyTo(dest);
            index += src.Length;
        }

        parts = null;

        return new ReassembledPacketData {
            data = buffer,
            packetIndex = currentPacketIndex,
        };
    }
}
