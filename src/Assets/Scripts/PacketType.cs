// What a server-to-client packet holds, byte 0 of each of its PacketChunks (PacketChunk.getPacketType).
public enum PacketType : byte {
    Invalid = 0,
    World = 1, // the server's tick, the players and, when the client is due one, the world as a WorldDiff (Server)
}
