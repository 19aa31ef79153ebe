using System;
using System.Runtime.InteropServices;

// The start of every PacketChunk: its packet's type (byte 0), the world snapshot the packet carries (0: none), and the
// chunk's place among its packet's chunks. ReassemblyBuffer strips it and joins the rest.
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PacketChunkHeader {
    public PacketType type;
    public UInt32 packetIndex;
    public UInt16 chunkIndex;
    public UInt16 chunkCount;
}
