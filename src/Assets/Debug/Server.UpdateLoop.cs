using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using static NetworkingBackend;
using Debug = UnityEngine.Debug;

// The other half of Server: updateLoopBody, run at the end of each update. It takes pending connections through their
// auth (none for GNS), reads each client's ClientToServerPacket, drops a client that stops answering, and every
// updateIntervalMs sends each client a World packet cut into PacketChunks: the server's tick, the players and, once the
// client has the world last sent to it, the newest world dump as a deflated WorldDiff against that one.
public unsafe partial class Server {

    const Int64 clientTimeoutMs = 10000;
    const Int64 authTimeoutMs = 10000;

    List<ContentDefinedChunkRef> diffChunkScratch = new List<ContentDefinedChunkRef>();

    private void updateLoopBody() {
        Int64 now = getTimeMs();
        receiveMessages(now);
        processPendingConnections(now);
        dropSilentClients(now);

        if (now - lastSendStartTimeMs < updateIntervalMs) return;
        lastSendStartTimeMs = now;

        if (lastDump != null && lastDump != worldData) {
            worldData = lastDump;
            packetIndex++;
            addSnapshot(packetIndex, worldData);
        }

        uint onlineMask = 0;
        for (int i = 0; i < PlayerDataList.COUNT; i++) {
            NetUid id = lastPlayerDataList.get(i).id;
            if (id != NetUid.Empty && isPlayerOnline(id)) onlineMask |= 1u << i;
        }

        /* keep the snapshots that clients have, the anchors of their next diffs */
        UInt32 keepFromId = packetIndex;
        foreach (ClientData c in clients) {
            sendWorldPacket(c, onlineMask);
            UInt32 acked = c.lastReceivedPacket.lastReceivedWorldPacketIndex;
            if (acked != 0 && acked < keepFromId) keepFromId = acked;
        }
        evictSnapshotsOlderThan(keepFromId);
    }

    private void receiveMessages(Int64 now) {
        foreach (PollGroup pollGroup in pollGroups) {
            if (pollGroup.isInvalid) continue;
            int n;
            do {
                n = receiveMessagesOnPollGroup(pollGroup, messagePtrs);
                for (int i = 0; i < n; i++) {
                    readMessage(pollGroup.type, messagePtrs[i], out byte[] buffer, out int length, out ConnectionId sender);
                    releaseMessage(pollGroup.type, messagePtrs[i]);
                    handleMessage(sender, buffer, length, now);
                }
            } while (n == messagePtrs.Length);
        }
    }

    private void handleMessage(ConnectionId sender, byte[] buffer, int length, Int64 now) {
        ClientData c = getClientByConnectionId(sender);
        if (c != null) {
            if (length != sizeof(ClientToServerPacket)) {
                Debug.LogWarning($"Dropped a {length} byte message from a client");
                return;
            }
            c.lastReceivedPacket = MemoryMarshal.Read<ClientToServerPacket>(buffer);
            c.lastMessageReceivedMs = now;
            return;
        }

        /* a Steam client first sends the secret of the invite it joined by; its other messages wait for that */
        PendingConnection p = pendingConnections.Find(x => x.connectionId == sender);
        if (p == null || p.skipAuth || length != authSecret.Length) return;
        pendingConnections.Remove(p);
        if (CryptographicOperations.FixedTimeEquals(new ReadOnlySpan<byte>(buffer, 0, length), authSecret)) {
            addClient(p.connectionId, now);
        } else {
            Debug.Log("Client auth failed");
            closeConnection(p.connectionId, "auth failed");
        }
    }

    private void processPendingConnections(Int64 now) {
        for (int i = 0; i < pendingConnections.Count;) {
            PendingConnection p = pendingConnections[i];
            if (p.skipAuth) {
                addClient(p.connectionId, now);
            } else if (now - p.connectionTimeMs > authTimeoutMs) {
                Debug.Log("Client auth timed out");
                closeConnection(p.connectionId, "auth timed out");
            } else {
                i++;
                continue;
            }
            pendingConnections.RemoveAt(i);
        }
    }

    private void addClient(ConnectionId connectionId, Int64 now) {
        Debug.Log("Client joined");
        clients.Add(new ClientData {
            connectionId = connectionId,
            lastMessageReceivedMs = now,
        });
    }

    private void dropSilentClients(Int64 now) {
        for (int i = 0; i < clients.Count;) {
            ClientData c = clients[i];
            if (now - c.lastMessageReceivedMs > clientTimeoutMs) {
                Debug.Log($"Client {c.lastReceivedPacket.playerData.getName()} stopped answering, dropped");
                closeConnection(c.connectionId, "timed out");
                clients.RemoveAt(i);
            } else {
                i++;
            }
        }
    }

    /*
        World packet: [server tick u64][last action received from this client i32][last action in the world sent i32]
        [online players mask u32][PlayerDataList][deflated WorldDiff, if the packet carries one]. The chunks' packetIndex
        is the snapshot of the diff (0: none). A client gets the next world only once it has the one sent before.
    */
    private void sendWorldPacket(ClientData c, uint onlineMask) {
        UInt32 acked = c.lastReceivedPacket.lastReceivedWorldPacketIndex;
        if (acked == packetIndex && packetIndex != 0) newDumpRequested = true;

        byte[] diff = null;
        if (worldData != null && acked == c.lastWorldPacketSentIndex && acked != packetIndex) {
            Snapshot anchor = null;
            if (acked != 0) snapshots.TryGetValue(acked, out anchor);
            byte[] rawDiff = WorldDiff.encode(anchor != null ? acked : WorldDiff.NoAnchor, anchor?.bytes, anchor?.chunkIndex, packetIndex, worldData, diffChunkScratch);
            diff = deflate(rawDiff);
            c.lastWorldPacketSentIndex = packetIndex;
            c.lastDiffUncompressedBytes = rawDiff.Length;
            c.lastDiffBytesSent = diff.Length;
        }

        PlayerDataList players = lastPlayerDataList;
        MemoryStream stream = new MemoryStream();
        using (BinaryWriter w = new BinaryWriter(stream)) {
            w.Write(lastKnownServerTick);
            w.Write(c.lastActionReceivedByServerIndex);
            w.Write(c.lastActionProcessedByServerIndex);
            w.Write(onlineMask);
            w.Write(new ReadOnlySpan<byte>(&players, sizeof(PlayerDataList)));
            if (diff != null) w.Write(diff);
        }
        sendChunked(c.connectionId, PacketType.World, diff != null ? packetIndex : 0, stream.ToArray());
    }

    private static void sendChunked(ConnectionId connectionId, PacketType type, UInt32 index, byte[] payload) {
        int headerSize = Marshal.SizeOf<PacketChunkHeader>();
        int room = PacketChunk.maxPacketSize - headerSize;
        int count = Math.Max(1, (payload.Length + room - 1) / room);
        SUtil.ReleaseAssert(count <= UInt16.MaxValue, "packet too big");
        for (int i = 0; i < count; i++) {
            int offset = i * room;
            int n = Math.Min(room, payload.Length - offset);
            PacketChunk chunk = new PacketChunk(headerSize + n);
            PacketChunkHeader header = new PacketChunkHeader {
                type = type,
                packetIndex = index,
                chunkIndex = (UInt16)i,
                chunkCount = (UInt16)count,
            };
            MemoryMarshal.Write(chunk.bytes, in header);
            new ReadOnlySpan<byte>(payload, offset, n).CopyTo(chunk.bytes.Slice(headerSize));
            sendBytes(connectionId, chunk.allBytesTuple.Item1, chunk.length, RELIABLE_LANE, PacketFlags.Reliable | PacketFlags.NoNagle);
        }
    }

    private static byte[] deflate(byte[] bytes) {
        MemoryStream output = new MemoryStream();
        using (DeflateStream deflater = new DeflateStream(output, CompressionLevel.Fastest)) {
            deflater.Write(bytes, 0, bytes.Length);
        }
        return output.ToArray();
    }
}
