/*
 * Runs the authoritative game host: it listens for clients over GNS on IP port 1337 and, when
 * Steam is initialized, over Steam P2P, and each update merges the host's and clients' input
 * actions into one list before stepping the world. Connection events from NetworkingBackend either
 * park new connections as pending or drop clients, while update gives each client a player slot
 * from its last received packet and kicks clients when no slot is free. World saves are made on
 * request or while nobody is connected, snapshots are split into content-defined chunks indexed by
 * hash, and each update ends by calling updateLoopBody.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Standart.Hash.xxHash;
using static NetworkingBackend;
using static InputActionManager;
using Steamworks;
using System.Linq;
using System.Diagnostics.Contracts;
using Unity.Collections.LowLevel.Unsafe;
using System.IO.Compression;
using Debug = UnityEngine.Debug;

public partial class Server : NetworkManager {

    /// <summary>
    /// Lane indexes configured on every accepted connection by connectionStatusChangedCallback.
    /// </summary>
    const int UNRELIABLE_LANE = 0;
    const int RELIABLE_LANE = 1;

    /// <summary>
    /// State for a connection once it is in `clients`; lastReceivedPacket is read again on every
    /// update rather than consumed.
    /// </summary>
    class ClientData {
        public ConnectionId connectionId;
        public UInt32 lastWorldPacketSentIndex = 0;

        /// <summary>
        /// These two counts are only read here by getClientLagSnapshot.
        /// </summary>
        public int lastDiffBytesSent = 0;
        public int lastDiffUncompressedBytes = 0;

        public ClientToServerPacket lastReceivedPacket;

        /* indexes of input actions client sent server */
        /* 0 if no input actions processed */
        public int lastActionProcessedByServerIndex = 0;

        /* 0 if no input actions received */
        public int lastActionReceivedByServerIndex = 0;

        public Int64 lastMessageReceivedMs = -1;
    }

    /// <summary>
    /// A connection already accepted by the backend but not yet in `clients`; skipAuth is true for
    /// GNS connections and false for Steam ones.
    /// </summary>
    class PendingConnection {
        public ConnectionId connectionId;
        public Int64 connectionTimeMs;
        public bool skipAuth;
    }

    /// <summary>
    /// update clears this flag once it has made a save.
    /// </summary>
    bool newDumpRequested = false;
    byte[] lastDump = null;
    PlayerDataList lastPlayerDataList = default;
    byte[] worldData = null;
    uint packetIndex = 0;
    Int64 lastSendStartTimeMs = 0;
    const Int64 updateIntervalMs = 32;
    Int64 lastDumpTimeMs = -10000;
    UInt64 lastKnownServerTick = 0;
    List<PendingConnection> pendingConnections = new List<PendingConnection>();
    List<ClientData> clients = new List<ClientData>();
    List<BoxStruct<InputAction>> mergedInputActions = new List<BoxStruct<InputAction>>();

    ListenSocket steamListenSocket = ListenSocket.Invalid;
    PollGroup steamPollGroup = PollGroup.Invalid;

    ListenSocket gnsListenSocket = ListenSocket.Invalid;
    PollGroup gnsPollGroup = PollGroup.Invalid;

    nint[] messagePtrs = new nint[265];

    /// <summary>
    /// Index 0 holds the GNS poll group and index 1 the Steam one, which stays Invalid when Steam
    /// was not initialized.
    /// </summary>
    PollGroup[] pollGroups = new PollGroup[2];

    /* id 0 = invalid, empty world */
    /* saved so we can generate diffs to per-client needs */
    Dictionary<UInt32, Snapshot> snapshots = new Dictionary<UInt32, Snapshot>();

    /* scratch list reused for CDC chunking on each snapshot save */
    List<ContentDefinedChunkRef> snapshotChunkScratch = new List<ContentDefinedChunkRef>();

    class Snapshot {
        public byte[] bytes;
        /* hash to (offset, length) within `bytes`, built once when the snapshot is saved */
        public Dictionary<UInt64, ContentDefinedChunkRef> chunkIndex;
    }

    /* for each consecutively sent packet from the server to clients */
    /* this is incremented */
    /* 
        used to determine if latest world state has already been sent
    */
    UInt64 serverToClientPacketIndex = 1;

    /// <summary>
    /// Filled with random bytes only when Steam P2P listening starts, and published inside the
    /// Steam connect string.
    /// </summary>
    byte[] authSecret = new byte[Constants.MULTIPLAYER_AUTH_KEY_LENGTH];

    public struct ClientLagInfo {
        public string name;
        public ulong ticksBehind;
        public int lastDiffBytesSent;
        public int lastDiffUncompressedBytes;
    }

    ClientData getClientByConnectionId(ConnectionId connectionId) {
        foreach (ClientData c in clients) {
            if (c.connectionId == connectionId) {
                return c;
            }
        }

        return null;
    }

    public int connectedClientCount { get { return clients.Count; } }

    /// <summary>
    /// Measures how far each client's last reported tick trails serverTick, clamped at zero: server
    /// tick 100 with client tick 97 gives 3, and a client at 105 gives 0 instead of wrapping in the
    /// unsigned subtraction.
    /// </summary>
    public List<ClientLagInfo> getClientLagSnapshot(ulong serverTick) {
        List<ClientLagInfo> result = new List<ClientLagInfo>();
        foreach (ClientData client in clients) {
            ulong clientTick = client.lastReceivedPacket.clientCurrentTick;
            ulong ticksBehind = (ulong)(serverTick > clientTick ? (long)(serverTick - clientTick) : 0L);
            result.Add(new ClientLagInfo {
                name = client.lastReceivedPacket.playerData.getName(),
                ticksBehind = ticksBehind,
                lastDiffBytesSent = client.lastDiffBytesSent,
                lastDiffUncompressedBytes = client.lastDiffUncompressedBytes,
            });
        }
        return result;
    }

    public override void update(World world, InputActionManager inputActionManager) {
        lastPlayerDataList = world.data.players;
        // The host's own player data is written first and must succeed, or the release assertion
        // fails.
        PlayerData hostPlayerData = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
        bool result = updatePlayerData(world, hostPlayerData);
        SUtil.ReleaseAssert(result, "");

        loadAllocatorStateIfNeeded(world);

        // Local actions move into the merge list and are cleared from the manager so each is
        // applied only once.
        foreach (BoxStruct<InputAction> action in inputActionManager.myInputActions) {
            mergedInputActions.Add(action);
        }
        inputActionManager.myInputActions.Clear();

        // i is advanced by hand: when a client is removed, i stays put so the client shifted into
        // slot i is not skipped.
        for (int i = 0; i < clients.Count;) {
            ClientData c = clients[i];

            // A client whose last packet carries an empty player id gets no slot and contributes
            // no actions this update.
            if (c.lastReceivedPacket.playerData.id == NetUid.Empty) {
                i++;
                continue;
            }

            /* save or replace player data */
            bool loaded = updatePlayerData(world, c.lastReceivedPacket.playerData);
            // No slot was updated: search slots 0 up to but not including SPECTATOR_PLAYER_INDEX
            // for one held neither by the host nor by any connected client, and give the first
            // such slot to this client, overwriting its old contents.
            if (!loaded) {
                for (int byPlayerIndex = 0; byPlayerIndex < Constants.SPECTATOR_PLAYER_INDEX; byPlayerIndex++) {
                    PlayerData hasPlayerData = world.data.players.get(byPlayerIndex);
                    if (PiperMain.p.game.playerId.Equals(hasPlayerData.id)) continue;
                    bool found = false;
                    foreach (ClientData otherClient in clients) {
                        if (otherClient.lastReceivedPacket.playerData.id.Equals(hasPlayerData.id)) {
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        Debug.Log($"New player {c.lastReceivedPacket.playerData.getName()}/{c.lastReceivedPacket.playerData.id} overwrites index {byPlayerIndex} (was {world.data.players.get(byPlayerIndex).getName()}/{world.data.players.get(byPlayerIndex).id})");
                        world.data.players.set(byPlayerIndex, c.lastReceivedPacket.playerData);
                        loaded = true;
                        break;
                    }
                }
            }
            // No free slot was found, so the client is closed and removed, and the loop continues
            // without incrementing i.
            if (!loaded) {
                closeConnection(c.connectionId, "server is full");
                clients.RemoveAt(i);
                continue;
            } else {
                /* successful player data update, continue */
                i++;
            }

            // Reads at most 15 actions, stopping at the first None. Because the same packet is
            // read on every update, only sequence numbers above lastActionReceivedByServerIndex
            // are merged: with a last index of 7 and packet actions 6, 7, 8, only 8 is added and
            // the index becomes 8.
            for (int j = 0; j < 15; j++) {
                InputAction action = c.lastReceivedPacket[j];
                if (action.type == InputActionType.None) break;
                // merging the input actions of each player
                // does not necessarily preserve the ordering between players

                if (action.sequenceNumber > c.lastActionReceivedByServerIndex) {
                    c.lastActionReceivedByServerIndex = action.sequenceNumber;
                    mergedInputActions.Add(new BoxStruct<InputAction>(action));
                }
            }
        }

        // The merged actions are applied, then handed to the replay recorder in the same order,
        // then cleared before world.update.
        apply(world, mergedInputActions);

        if (PiperMain.p.game.replayRecorder != null) {
            PiperMain.p.game.replayRecorder.update(world, mergedInputActions);
        }

        mergedInputActions.Clear();

        world.update();

        lastKnownServerTick = world.data.currentTick;

        Int64 millisNow = getTimeMs();
        Int64 millisSinceLastDump = millisNow - lastDumpTimeMs;

        // A save is made when one was requested and at least 1000 ms have passed since the last
        // save, or when no clients are connected and more than 2000 ms have passed.
        if ((newDumpRequested && millisSinceLastDump >= 1000) || (clients.Count == 0 && millisSinceLastDump > 2000)) {
            lastDumpTimeMs = millisNow;

            byte[] newDump = world.save();
            // Each client's processed index is set to its received index, marking all actions
            // received so far as included in this save.
            foreach (ClientData client in clients) {
                client.lastActionProcessedByServerIndex = client.lastActionReceivedByServerIndex;
            }
            lastDump = newDump;
            newDumpRequested = false;
        }

        updateLoopBody();
        return;
    }

    /// <summary>
    /// The array is pinned so the chunker and xxHash64 can read it through a pointer. Chunks are
    /// hashed with seed 0; when two chunks share a hash, TryAdd keeps the first one's offset and
    /// length. A snapshot already stored under the same id is replaced.
    /// </summary>
    private unsafe void addSnapshot(UInt32 id, byte[] bytes) {
        Dictionary<UInt64, ContentDefinedChunkRef> chunkIndex = new Dictionary<UInt64, ContentDefinedChunkRef>();

        fixed (byte* p = bytes) {
            // Reuses snapshotChunkScratch as the output list instead of allocating a new list per
            // save.
            ContentDefinedChunker.split(p, bytes.Length, snapshotChunkScratch);
            for (int i = 0; i < snapshotChunkScratch.Count; i++) {
                ContentDefinedChunkRef chunk = snapshotChunkScratch[i];
                UInt64 hash = xxHash64.ComputeHash(p + chunk.offset, chunk.length, 0ul);
                chunkIndex.TryAdd(hash, chunk);
            }
        }

        snapshots[id] = new Snapshot {
            bytes = bytes,
            chunkIndex = chunkIndex,
        };
    }

    /// <summary>
    /// Keys are collected first because removing from a Dictionary while enumerating it throws, and
    /// the list is created only if a key qualifies. With keys 3, 5 and 8 and keepFromId 5, only 3
    /// is removed.
    /// </summary>
    private void evictSnapshotsOlderThan(UInt32 keepFromId) {
        List<UInt32> toRemove = null;
        foreach (KeyValuePair<UInt32, Snapshot> kvp in snapshots) {
            if (kvp.Key < keepFromId) {
                toRemove ??= new List<UInt32>();
                toRemove.Add(kvp.Key);
            }
        }
        if (toRemove != null) {
            foreach (UInt32 id in toRemove) {
                snapshots.Remove(id);
            }
        }
    }

    public Server() {
        Debug.Log($"Server is running...");
        loopStart();
    }

	private void loopStart() {
        // GNS listening always starts; Steam listening starts only when
        // SteamManagerStatic.initialized is true.
        gnsListenSocket = gns.createListenSocketIP(1337);
        gnsPollGroup = gns.createPollGroup();
        Debug.Log("GNS listening on port 1337");

        if (SteamManagerStatic.initialized) {
            steamListenSocket = steam.createListenSocketP2P(1337);
            steamPollGroup = steam.createPollGroup();

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
                rng.GetBytes(authSecret);
            }

            // Each '/' in the Base64 secret becomes '_' so the secret adds no path separator to
            // the steamNetP2P connect string published as "connect" rich presence; the log line
            // leaves the secret out.
            string auth = Convert.ToBase64String(authSecret);
            auth = auth.Replace('/', '_');
            string connectCmd = $"+connect steamNetP2P://{SteamUser.GetSteamID()}/{auth}";
            SteamFriends.SetRichPresence("connect", connectCmd);
            Debug.Log($"Steam P2P listening, connect string = +connect steamNetP2P://{SteamUser.GetSteamID()}/<hidden>");
        }

        pollGroups[0] = gnsPollGroup;
        pollGroups[1] = steamPollGroup;

        // Subscribes only after the listen sockets and poll groups exist, so the callback can
        // match events against them.
        connectionStatusChanged += connectionStatusChangedCallback;
	}

	private void connectionStatusChangedCallback(ConnectionStatusChangedEvent data) {
        Debug.Log("Connection status change: " + data.newState);

        // Each event is attributed to a backend by its listen socket, and exactly one of the two
        // must match.
        bool fromSteam = !steamListenSocket.isInvalid && data.listenSocket == steamListenSocket;
        bool fromGns = !gnsListenSocket.isInvalid && data.listenSocket == gnsListenSocket;
        SUtil.ReleaseAssert(fromSteam ^ fromGns, "");

        // A new incoming connection is accepted, put in its backend's poll group, given two lanes
        // of equal weight and parked as pending; it does not join `clients` here.
        if (data.oldState == ConnectionState.None && data.newState == ConnectionState.Connecting) {
            Debug.Log("Client connected!");

            /* accept connection */
            acceptConnection(data.connection);
            PollGroup pg = fromSteam ? steamPollGroup : gnsPollGroup;
            setConnectionPollGroup(data.connection, pg);
            configureConnectionLanes(data.connection, 2, new[] { UNRELIABLE_LANE, RELIABLE_LANE }, new ushort[] { 1, 1 });
            Debug.Log($"Client connection accepted, waiting for auth (skipAuth={fromGns})");
            pendingConnections.Add(new PendingConnection() {
                connectionId = data.connection,
                connectionTimeMs = getTimeMs(),
                skipAuth = fromGns,
            });

            return;
        }

        // Only `clients` is searched, so a connection that closes while still pending logs
        // "Connection not found!" and is not closed here.
        if (data.newState == ConnectionState.ClosedByPeer || data.newState == ConnectionState.ProblemDetectedLocally) {
            ClientData c = getClientByConnectionId(data.connection);
            if (c == null) {
                Debug.Log("Connection not found!");
                return;
            }

            Debug.Log("Client disconnected! " + data.newState);
            closeConnection(data.connection, "client disconnected");
            clients.Remove(c);

            return;
        }
    }

    public override void Dispose() {
        loopEnd();
    }

    private void loopEnd() {
        // Unsubscribes first so events raised while connections close no longer reach this server.
        connectionStatusChanged -= connectionStatusChangedCallback;

        foreach (ClientData c in clients) {
            closeConnection(c.connectionId, "server stopped");
        }

        // Each handle is reset to Invalid after release, so running loopEnd again skips it.
        if (!steamPollGroup.isInvalid) {
            destroyPollGroup(steamPollGroup);
            steamPollGroup = PollGroup.Invalid;
        }

        if (!gnsPollGroup.isInvalid) {
            destroyPollGroup(gnsPollGroup);
            gnsPollGroup = PollGroup.Invalid;
        }

        if (!steamListenSocket.isInvalid) {
            closeListenSocket(steamListenSocket);
            steamListenSocket = ListenSocket.Invalid;
            // Clearing rich presence withdraws the published connect string along with the Steam
            // socket.
            SteamFriends.SetRichPresence("connect", null);
        }

        if (!gnsListenSocket.isInvalid) {
            closeListenSocket(gnsListenSocket);
            gnsListenSocket = ListenSocket.Invalid;
        }

		Debug.Log("SERVER worker stopped");
    }

    /// <summary>
    /// The host is always online; any other player counts as online while a connected client's last
    /// packet carries their id.
    /// </summary>
    public override bool isPlayerOnline(NetUid playerId) {
        if (playerId == PiperMain.p.game.playerId) return true;
        
        foreach (ClientData client in clients) {
            if (client.lastReceivedPacket.playerData.id.Equals(playerId)) {
                return true;
            }
        }

        return false;
    }
}
