using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Steamworks;
using static NetworkingBackend;
using Debug = UnityEngine.Debug;

// Plays on a server (PiperGame.ConnectToAddress): connects to "address[:port]" (port 1337 by default) through GNS, or
// to a Steam invite's "steamNetP2P://<steam id>/<secret>". Each update it reads the server's World packets (Server),
// loads the world from their diffs and takes the players from them, applies this player's new input actions at once
// (and again after each load, until a world from the server has them), steps the world, and sends the server a
// ClientToServerPacket: its tick, the last world it got, its player data and the actions the server hasn't got yet.
// When the connection is lost it says so and PiperGame goes back to single player with the world as it is.
public unsafe class Client : NetworkManager {
    const int UNRELIABLE_LANE = 0;
    const ushort DEFAULT_PORT = 1337;
    const string STEAM_PREFIX = "steamNetP2P://";
    const Int64 timeoutMs = 10000;

    ClientConnection connection;
    ReassemblyBuffer reassemblyBuffer = new ReassemblyBuffer();
    nint[] messagePtrs = new nint[256];
    bool lost = false;
    Int64 lastMessageReceivedMs;

    /* the world last loaded (the anchor of the next diff) and its snapshot index; 0 before the first */
    byte[] worldBytes = null;
    UInt32 worldPacketIndex = 0;
    bool worldHasThisPlayer = false;

    PlayerDataList players;
    uint onlineMask = 0;
    UInt64 serverTick = 0; // the last packet's, plus the updates since
    UInt64 clientTick = 0;

    int lastActionReceivedByServerIndex = 0;
    /* applied here but not yet in a world from the server */
    List<BoxStruct<InputAction>> unprocessedActions = new List<BoxStruct<InputAction>>();

    public Client(string addr) {
        Debug.Log($"Connecting to {addr}...");
        lastMessageReceivedMs = getTimeMs();
        connectionStatusChanged += connectionStatusChangedCallback;

        if (addr.StartsWith(STEAM_PREFIX)) {
            if (!SteamManagerStatic.initialized) {
                connectionLost("Steam is not running");
                return;
            }
            string[] parts = addr.Substring(STEAM_PREFIX.Length).Split('/');
            SteamNetworkingIdentity identity = new SteamNetworkingIdentity();
            identity.SetSteamID(new CSteamID(ulong.Parse(parts[0])));
            connection = steam.connectP2P(identity, DEFAULT_PORT);
            byte[] secret = Convert.FromBase64String(parts[1].Replace('_', '/'));
            sendBytes(connection.connectionId, secret, secret.Length, UNRELIABLE_LANE, PacketFlags.Reliable);
            return;
        }

        string host = addr.Trim();
        ushort port = DEFAULT_PORT;
        int colon = host.LastIndexOf(':');
        if (colon >= 0 && ushort.TryParse(host.Substring(colon + 1), out port)) {
            host = host.Substring(0, colon);
        } else {
            port = DEFAULT_PORT;
        }
        connection = gns.connectByIP(host, port);
        if (connection.isInvalid) connectionLost($"can't find {host}");
    }

    public bool hasLoadedWorld() {
        return worldHasThisPlayer;
    }

    public ulong getTicksBehind() {
        return serverTick > clientTick ? serverTick - clientTick : 0;
    }

    public override void update(World world, InputActionManager inputActionManager) {
        if (lost) return; // PiperGame goes single player next

        Int64 now = getTimeMs();
        receiveMessages(world, now);
        if (lost) return;
        if (now - lastMessageReceivedMs > timeoutMs) {
            connectionLost("the server stopped answering");
            return;
        }

        PlayerData playerData = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
        worldHasThisPlayer = worldBytes != null && updatePlayerData(world, playerData);
        if (worldHasThisPlayer) {
            loadAllocatorStateIfNeeded(world);
            /* fills in each action's allocator state (this player's slot), as the server will apply it */
            InputActionManager.apply(world, inputActionManager.myInputActions);
            unprocessedActions.AddRange(inputActionManager.myInputActions);
            world.update();
            clientTick = world.data.currentTick;
        }
        /* before the server's world and this player's slot in it are here, there is nothing to act on */
        inputActionManager.myInputActions.Clear();
        serverTick++;

        sendPacket(playerData);
    }

    private void receiveMessages(World world, Int64 now) {
        int n;
        do {
            n = receiveMessagesOnConnection(connection, messagePtrs);
            for (int i = 0; i < n; i++) {
                readMessage(connection.type, messagePtrs[i], out byte[] buffer, out int length, out ConnectionId sender);
                releaseMessage(connection.type, messagePtrs[i]);
                lastMessageReceivedMs = now;

                PacketChunk chunk = new PacketChunk(buffer);
                if (chunk.getPacketType() != PacketType.World) continue;
                reassemblyBuffer.addChunk(chunk);
                ReassemblyBuffer.ReassembledPacketData packet = reassemblyBuffer.tryPopReassembled();
                if (packet != null) readWorldPacket(world, packet);
            }
        } while (n == messagePtrs.Length);
    }

    /* the layout Server.sendWorldPacket writes */
    private void readWorldPacket(World world, ReassemblyBuffer.ReassembledPacketData packet) {
        byte[] data = packet.data;
        serverTick = BitConverter.ToUInt64(data, 0);
        lastActionReceivedByServerIndex = BitConverter.ToInt32(data, 8);
        int lastActionProcessedByServerIndex = BitConverter.ToInt32(data, 12);
        onlineMask = BitConverter.ToUInt32(data, 16);
        players = MemoryMarshal.Read<PlayerDataList>(new ReadOnlySpan<byte>(data, 20, sizeof(PlayerDataList)));
        int diffOffset = 20 + sizeof(PlayerDataList);

        if (data.Length > diffOffset) {
            byte[] diff = inflate(data, diffOffset);
            uint anchorId = WorldDiff.peekAnchorId(diff);
            SUtil.ReleaseAssert(anchorId == WorldDiff.NoAnchor || anchorId == worldPacketIndex, "world diff against a world this client doesn't have");
            byte[] newWorldBytes = WorldDiff.decode(diff, anchorId == WorldDiff.NoAnchor ? null : worldBytes, out uint newId);
            SUtil.ReleaseAssert(newId == packet.packetIndex, "world packet index mismatch");

            bool first = worldBytes == null;
            world.load(newWorldBytes, false);
            worldBytes = newWorldBytes;
            worldPacketIndex = newId;
            world.data.players = players;
            if (first) {
                Debug.Log("Loaded the server's world");
                IAfterWorldLoad.RunAll(world);
            }

            unprocessedActions.RemoveAll(action => action.v.sequenceNumber <= lastActionProcessedByServerIndex);
            InputActionManager.apply(world, unprocessedActions);
        } else if (worldBytes != null) {
            world.data.players = players;
        }
    }

    private void sendPacket(PlayerData playerData) {
        ClientToServerPacket packet = default;
        packet.clientCurrentTick = clientTick;
        packet.lastReceivedWorldPacketIndex = worldPacketIndex;
        packet.playerData = playerData;
        int n = 0;
        foreach (BoxStruct<InputAction> action in unprocessedActions) {
            if (n == ClientToServerPacket.MAX_INPUT_ACTIONS) break;
            if (action.v.sequenceNumber > lastActionReceivedByServerIndex) packet[n++] = action.v;
        }

        byte[] bytes = new byte[sizeof(ClientToServerPacket)];
        MemoryMarshal.Write(bytes, in packet);
        sendBytes(connection.connectionId, bytes, bytes.Length, UNRELIABLE_LANE, PacketFlags.Unreliable | PacketFlags.NoNagle);
    }

    private static byte[] inflate(byte[] bytes, int offset) {
        MemoryStream output = new MemoryStream();
        using (DeflateStream inflater = new DeflateStream(new MemoryStream(bytes, offset, bytes.Length - offset), CompressionMode.Decompress)) {
            inflater.CopyTo(output);
        }
        return output.ToArray();
    }

    private void connectionStatusChangedCallback(ConnectionStatusChangedEvent data) {
        if (connection.isInvalid || data.connection != connection.connectionId) return;
        Debug.Log("Connection status change: " + data.newState);
        if (data.newState == ConnectionState.ClosedByPeer) {
            connectionLost("the server closed the connection");
        } else if (data.newState == ConnectionState.ProblemDetectedLocally) {
            connectionLost(worldBytes == null ? "can't connect" : "connection problem");
        }
    }

    private void connectionLost(string reason) {
        if (lost) return;
        lost = true;
        Debug.LogWarning($"Disconnected from the server: {reason}. Continuing in single player.");
        PiperMain.p.serverAddress = ""; // the join is over: PiperGame.isNetworkReady stops waiting for it
        PiperMain.p.game.GoSingleplayerDeferred();
    }

    public override bool isPlayerOnline(NetUid playerId) {
        if (playerId == PiperMain.p.game.playerId) return true;
        for (int i = 0; i < PlayerDataList.COUNT; i++) {
            if (players.get(i).id == playerId) return (onlineMask >> i & 1) != 0;
        }
        return false;
    }

    public override void Dispose() {
        connectionStatusChanged -= connectionStatusChangedCallback;
        if (!connection.isInvalid) closeClientConnection(connection, "client left");
        connection = default;
    }
}
