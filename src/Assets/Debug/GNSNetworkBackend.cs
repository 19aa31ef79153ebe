/*
 * Carries a connection-oriented messaging backend over non-blocking TCP sockets. Outgoing messages
 * are written as length-and-lane frames into a per-connection send buffer and flushed as far as
 * the socket takes them. Incoming bytes collect in a per-connection receive buffer and are cut
 * into whole frames, each becoming a queued message block. Listen sockets, poll groups and
 * connections all take their handles from one shared counter, so no two objects of any kind share
 * one. Every state change goes through setState, which only queues an event; runCallbacks polls
 * first and then raises what is queued, and the receive calls also poll before draining queues. A
 * server calls acceptConnection on an incoming connection, which sends an empty frame on the
 * reserved lane that moves the client from Connecting to Connected.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Steamworks;
using Debug = UnityEngine.Debug;

// The game's backend for connections by address, without Steam (NetworkingBackend.gns). The GameNetworkingSockets
// library it wrapped can't be had here, so it carries SteamNetworkingBackend's calls itself, over .NET TCP sockets
// between processes: each message goes as one frame [length u32][lane u16][bytes], so messages arrive whole and in
// order. Every lane is reliable and they share the connection's stream; the send flags change nothing. The sockets are
// non-blocking and polled on the main thread by runCallbacks and the receive calls; status changes are queued and raised
// from runCallbacks through NetworkingBackend.fireConnectionStatusChanged. Messages are SteamNetworkingMessage_t in
// unmanaged memory, the layout GameNetworkingSockets shares with Steam.
public unsafe class GNSNetworkBackend {
    /// <summary>
    /// Four bytes of little-endian payload length, then two of lane, as queueFrame writes them and
    /// takeFrames reads them; a 10-byte message takes 16 bytes on the stream.
    /// </summary>
    const int FRAME_HEADER_SIZE = 6;
    const ushort ACCEPTED_LANE = 0xFFFF; // an empty frame on it tells the connecting side it was accepted

    /// <summary>
    /// One connection's socket and buffers. receiveBuffer holds bytes not yet cut into frames, and
    /// sendBuffer holds framed bytes the socket has not taken yet. received holds whole message
    /// blocks until a receive call hands them out or closeHandle frees them.
    /// </summary>
    class Connection {
        public uint handle;
        public Socket socket;
        public uint listenSocket; // 0 for a connection this side opened
        public uint pollGroup;
        public ConnectionState state = ConnectionState.None;
        public bool socketConnected; // the TCP connect finished
        /// <summary>
        /// Lane 0 only until configureConnectionLanes raises it; send refuses any other lane.
        /// </summary>
        public int laneCount = 1;
        public byte[] receiveBuffer = new byte[64 * 1024];
        public int receiveLength;
        public byte[] sendBuffer = new byte[64 * 1024];
        public int sendLength;
        public Queue<IntPtr> received = new Queue<IntPtr>();
    }

    /* when not 0, createListenSocketIP listens on this port instead of the one asked for (a free port, for tests) */
    public ushort listenPortOverride = 0;

    /// <summary>
    /// Starts at 1 so 0 stays free: ClientConnection treats handle 0 as invalid, and 0 in a
    /// connection's listenSocket or pollGroup means none.
    /// </summary>
    uint nextHandle = 1;
    Dictionary<uint, Socket> listenSockets = new Dictionary<uint, Socket>();
    HashSet<uint> pollGroups = new HashSet<uint>();
    Dictionary<uint, Connection> connections = new Dictionary<uint, Connection>();
    Queue<ConnectionStatusChangedEvent> pendingEvents = new Queue<ConnectionStatusChangedEvent>();

    public static void init() {
        NetworkingBackend.gns = new GNSNetworkBackend();
    }

    /// <summary>
    /// Closes every connection, flushing once what each has queued, then every listener. Pending
    /// events are dropped, so none is raised for what was closed. The ToList copy is needed because
    /// closeHandle removes from the dictionary being walked.
    /// </summary>
    public void cleanup() {
        foreach (uint handle in connections.Keys.ToList()) closeHandle(handle);
        foreach (Socket socket in listenSockets.Values) socket.Close();
        listenSockets.Clear();
        pollGroups.Clear();
        pendingEvents.Clear();
    }

    public void runCallbacks() {
        // Polling first means accepts, finished connects, peer closes and accepted frames found
        // now are raised in this same call.
        poll();
        /* changes that the handlers cause wait for the next call; none is raised for a connection closed meanwhile */
        for (int n = pendingEvents.Count; n > 0 && pendingEvents.Count > 0; n--) {
            ConnectionStatusChangedEvent e = pendingEvents.Dequeue();
            if (connections.ContainsKey(e.connection.handle)) NetworkingBackend.fireConnectionStatusChanged(e);
        }
    }

    /// <summary>
    /// Binds on every IPv4 address with a backlog of 16. On failure it logs and returns
    /// ListenSocket.Invalid without using up a handle.
    /// </summary>
    public ListenSocket createListenSocketIP(ushort port) {
        if (listenPortOverride != 0) port = listenPortOverride;
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try {
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            socket.Listen(16);
        } catch (SocketException e) {
            Debug.LogWarning($"GNS can't listen on port {port}: {e.Message}");
            socket.Close();
            return ListenSocket.Invalid;
        }
        // Set non-blocking only after Listen, so the Accept in poll throws rather than waits if no
        // connection turns out to be there.
        socket.Blocking = false;
        uint handle = nextHandle++;
        listenSockets[handle] = socket;
        return new ListenSocket(NetworkingBackendType.NonSteam, handle);
    }

    /// <summary>
    /// A poll group is only a handle; connections point at it through their pollGroup field.
    /// </summary>
    public PollGroup createPollGroup() {
        uint handle = nextHandle++;
        pollGroups.Add(handle);
        return new PollGroup(NetworkingBackendType.NonSteam, handle);
    }

    // Starts connecting; the connection is Connected once the server accepts it. Invalid if the address doesn't resolve.
    public ClientConnection connectByIP(string addressString, ushort port) {
        IPAddress address;
        try {
            // Takes the first IPv4 address. First throws InvalidOperationException when there is
            // none, and the catch turns that into the default connection, whose handle is 0.
            address = Dns.GetHostAddresses(addressString).First(x => x.AddressFamily == AddressFamily.InterNetwork);
        } catch (Exception e) when (e is SocketException || e is InvalidOperationException || e is ArgumentException) {
            Debug.LogWarning($"GNS can't resolve {addressString}: {e.Message}");
            return default;
        }
        // NoDelay so small frames go out at once rather than waiting to be coalesced.
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { Blocking = false, NoDelay = true };
        Connection c = addConnection(socket, 0);
        // Connecting is queued before the connect attempt, so a failed connect queues a second
        // event, from Connecting to ProblemDetectedLocally.
        setState(c, ConnectionState.Connecting);
        try {
            // A non-blocking connect normally throws WouldBlock or InProgress, and pollConnection
            // finishes it later. If it completes at once, frames can be flushed straight away.
            socket.Connect(new IPEndPoint(address, port));
            c.socketConnected = true;
        } catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress) {
            /* finishes in poll */
        } catch (SocketException) {
            setState(c, ConnectionState.ProblemDetectedLocally);
        }
        // The handle is returned even after a failed connect; the queued state events tell the
        // caller how it went.
        return new ClientConnection(NetworkingBackendType.NonSteam, c.handle);
    }

    public void closeListenSocket(ListenSocket s) {
        SUtil.ReleaseAssert(s.type == NetworkingBackendType.NonSteam);
        // An unknown or already closed listen socket is ignored.
        if (!listenSockets.Remove(s.handle, out Socket socket)) return;
        socket.Close();
        /* as in Steam, the connections accepted on it close with it */
        foreach (Connection c in connections.Values.Where(c => c.listenSocket == s.handle).ToList()) closeHandle(c.handle);
    }

    public void destroyPollGroup(PollGroup g) {
        SUtil.ReleaseAssert(g.type == NetworkingBackendType.NonSteam);
        // Connections in the group fall back to group 0, which no group has. Their messages then
        // stay queued until read on the connection itself or until a new group is set.
        pollGroups.Remove(g.handle);
        foreach (Connection c in connections.Values) {
            if (c.pollGroup == g.handle) c.pollGroup = 0;
        }
    }

    public void closeConnection(ConnectionId c, string reason) {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        // The reason is not sent. The peer only sees its stream end (ClosedByPeer) or a socket
        // error, and no event is raised on this side.
        closeHandle(c.handle);
    }

    public void closeClientConnection(ClientConnection c, string reason) {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        closeHandle(c.handle);
    }

    public void acceptConnection(ConnectionId c) {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        // Asserts that the connection came in on a listen socket and is still Connecting.
        SUtil.ReleaseAssert(connections.TryGetValue(c.handle, out Connection conn) && conn.listenSocket != 0 && conn.state == ConnectionState.Connecting, "acceptConnection failed");
        // Connected lets pollConnection start reading what the client sent meanwhile, and the
        // empty frame on ACCEPTED_LANE tells the client it was accepted.
        setState(conn, ConnectionState.Connected);
        queueFrame(conn, ACCEPTED_LANE, null, 0);
    }

    public void setConnectionPollGroup(ConnectionId c, PollGroup g) {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam && g.type == NetworkingBackendType.NonSteam);
        SUtil.ReleaseAssert(connections.TryGetValue(c.handle, out Connection conn) && pollGroups.Contains(g.handle), "setConnectionPollGroup failed");
        conn.pollGroup = g.handle;
    }

    // Lanes share the one stream, so priorities and weights change nothing; a message on a lane past nLanes is refused.
    public void configureConnectionLanes(ConnectionId c, int nLanes, int[] lanePriorities, ushort[] laneWeights) {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        SUtil.ReleaseAssert(connections.TryGetValue(c.handle, out Connection conn) && nLanes > 0, "configureConnectionLanes failed");
        // Lanes 0 to nLanes-1 are then sent; for example, nLanes 2 lets lanes 0 and 1 through.
        conn.laneCount = nLanes;
    }

    public int receiveMessagesOnPollGroup(PollGroup g, IntPtr[] outMessages) {
        SUtil.ReleaseAssert(g.type == NetworkingBackendType.NonSteam);
        // Returns -1 for an unknown group.
        if (!pollGroups.Contains(g.handle)) return -1;
        poll();
        int n = 0;
        // Fills outMessages up to its length, connection by connection in dictionary order, each
        // one's messages in arrival order. Whatever does not fit stays queued. The caller owns the
        // returned blocks and frees them with releaseMessage.
        foreach (Connection c in connections.Values) {
            if (c.pollGroup != g.handle) continue;
            while (n < outMessages.Length && c.received.Count > 0) outMessages[n++] = c.received.Dequeue();
        }
        return n;
    }

    public int receiveMessagesOnConnection(ClientConnection c, IntPtr[] outMessages) {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        // Returns -1 for an unknown or closed connection; otherwise it drains that connection's
        // queue whatever its poll group.
        if (!connections.TryGetValue(c.handle, out Connection conn)) return -1;
        poll();
        int n = 0;
        while (n < outMessages.Length && conn.received.Count > 0) outMessages[n++] = conn.received.Dequeue();
        return n;
    }

    public void readMessage(IntPtr msgPtr, out byte[] buffer, out int length, out ConnectionId sender) {
        SteamNetworkingMessage_t* msg = (SteamNetworkingMessage_t*)msgPtr;
        length = msg->m_cbSize;
        // Copies the payload into a managed array, so the block can be released right after.
        buffer = new ReadOnlySpan<byte>((void*)msg->m_pData, length).ToArray();
        sender = new ConnectionId(NetworkingBackendType.NonSteam, msg->m_conn.m_HSteamNetConnection);
    }

    public void releaseMessage(IntPtr msgPtr) {
        // Each block from allocateMessage is one AllocHGlobal holding header and data together, so
        // one free releases both.
        Marshal.FreeHGlobal(msgPtr);
    }

    public MessageWrapper allocateMessage(int length) {
        // Header and payload share one allocation, with the data right after the header; a
        // 100-byte message takes sizeof(SteamNetworkingMessage_t) plus 100 bytes.
        IntPtr p = Marshal.AllocHGlobal(sizeof(SteamNetworkingMessage_t) + length);
        *(SteamNetworkingMessage_t*)p = new SteamNetworkingMessage_t { m_pData = p + sizeof(SteamNetworkingMessage_t), m_cbSize = length };
        return new MessageWrapper {
            type = NetworkingBackendType.NonSteam,
            msgPtr = p,
        };
    }

    // As in Steam, sending takes the messages over and frees them.
    public void sendMessages(MessageWrapper[] messages) {
        foreach (MessageWrapper message in messages) sendMessage(message);
    }

    public void sendMessage(MessageWrapper message) {
        SUtil.ReleaseAssert(message.type == NetworkingBackendType.NonSteam);
        SteamNetworkingMessage_t* msg = (SteamNetworkingMessage_t*)message.msgPtr;
        // Goes to the connection and lane set in the header; the block is freed whether or not
        // send accepts it.
        send(msg->m_conn.m_HSteamNetConnection, msg->m_idxLane, (byte*)msg->m_pData, msg->m_cbSize);
        releaseMessage(message.msgPtr);
    }

    public void sendBytes(ConnectionId c, byte[] buffer, int length, int lane, PacketFlags flags) {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        // flags are ignored. The bytes are copied into the send buffer before this returns, so the
        // caller keeps its array.
        fixed (byte* p = buffer) send(c.handle, lane, p, length);
    }

    Connection addConnection(Socket socket, uint listenSocket) {
        // The state stays None until the caller's setState.
        Connection c = new Connection { handle = nextHandle++, socket = socket, listenSocket = listenSocket };
        connections[c.handle] = c;
        return c;
    }

    void setState(Connection c, ConnectionState newState) {
        ConnectionState oldState = c.state;
        c.state = newState;
        // Queued, not raised; runCallbacks raises it later through NetworkingBackend.
        pendingEvents.Enqueue(new ConnectionStatusChangedEvent {
            BackendType = NetworkingBackendType.NonSteam,
            connection = new ConnectionId(NetworkingBackendType.NonSteam, c.handle),
            listenSocket = c.listenSocket == 0 ? ListenSocket.Invalid : new ListenSocket(NetworkingBackendType.NonSteam, c.listenSocket),
            oldState = oldState,
            newState = newState,
        });
    }

    bool isOpen(Connection c) => c.state == ConnectionState.Connecting || c.state == ConnectionState.Connected;

    void closeHandle(uint handle) {
        // Removed first, so no queued event for it is raised later and a repeated close does
        // nothing.
        if (!connections.Remove(handle, out Connection c)) return;
        // Only what the socket takes in this one send still goes out before the socket closes.
        if (isOpen(c)) flush(c);
        try {
            // Shutdown can throw on a socket that never connected; that is ignored because the
            // socket is closed anyway.
            c.socket.Shutdown(SocketShutdown.Both);
        } catch (SocketException) {
        }
        c.socket.Close();
        while (c.received.Count > 0) releaseMessage(c.received.Dequeue());
    }

    void send(uint handle, int lane, byte* data, int length) {
        /* as Steam refuses a message for a connection that is gone, or on a lane it doesn't have */
        if (!connections.TryGetValue(handle, out Connection c) || !isOpen(c)) return;
        // A lane at or past laneCount is logged and dropped.
        if (lane < 0 || lane >= c.laneCount) {
            Debug.LogWarning($"GNS message on lane {lane} of a connection with {c.laneCount} lanes not sent");
            return;
        }
        queueFrame(c, (ushort)lane, data, length);
    }

    void queueFrame(Connection c, ushort lane, byte* data, int length) {
        int needed = c.sendLength + FRAME_HEADER_SIZE + length;
        // Grows to at least double, so many small frames do not resize each time; for example,
        // 65530 queued bytes plus a 10-byte message need 65546, so the buffer grows to 131072.
        if (needed > c.sendBuffer.Length) Array.Resize(ref c.sendBuffer, Math.Max(needed, c.sendBuffer.Length * 2));
        BinaryPrimitives.WriteInt32LittleEndian(c.sendBuffer.AsSpan(c.sendLength), length);
        BinaryPrimitives.WriteUInt16LittleEndian(c.sendBuffer.AsSpan(c.sendLength + 4), lane);
        new ReadOnlySpan<byte>(data, length).CopyTo(c.sendBuffer.AsSpan(c.sendLength + FRAME_HEADER_SIZE));
        c.sendLength = needed;
        // Sends at once; whatever the socket does not take waits for the next flush from poll.
        flush(c);
    }

    void flush(Connection c) {
        // Before the TCP connect finishes nothing is sent, and frames pile up in the buffer.
        if (!c.socketConnected || c.sendLength == 0) return;
        int sent = c.socket.Send(c.sendBuffer, 0, c.sendLength, SocketFlags.None, out SocketError error);
        // WouldBlock leaves the buffer as it was for the next poll.
        if (error == SocketError.WouldBlock) return;
        if (error != SocketError.Success) {
            setState(c, ConnectionState.ProblemDetectedLocally);
            return;
        }
        // Moves the unsent tail to the front, so the buffer always starts at the next byte to
        // send.
        Buffer.BlockCopy(c.sendBuffer, sent, c.sendBuffer, 0, c.sendLength - sent);
        c.sendLength -= sent;
    }

    void poll() {
        foreach (KeyValuePair<uint, Socket> listener in listenSockets) {
            // Accepts every pending incoming connection. Each starts Connecting and waits for
            // acceptConnection.
            while (listener.Value.Poll(0, SelectMode.SelectRead)) {
                Socket socket;
                try {
                    socket = listener.Value.Accept();
                } catch (SocketException) {
                    break;
                }
                socket.Blocking = false;
                socket.NoDelay = true;
                Connection c = addConnection(socket, listener.Key);
                c.socketConnected = true;
                setState(c, ConnectionState.Connecting);
            }
        }
        foreach (Connection c in connections.Values) {
            pollConnection(c);
        }
    }

    void pollConnection(Connection c) {
        if (!isOpen(c)) return;
        if (!c.socketConnected) {
            // A connect in progress is finished once the socket turns writable or reports an
            // error; the socket's Error option tells which of the two it was.
            if (!c.socket.Poll(0, SelectMode.SelectWrite) && !c.socket.Poll(0, SelectMode.SelectError)) return;
            if ((int)c.socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error) != 0) {
                setState(c, ConnectionState.ProblemDetectedLocally);
                return;
            }
            c.socketConnected = true;
        }
        flush(c);
        /* what an incoming connection sends waits in its socket until it is accepted */
        if (c.listenSocket != 0 && c.state != ConnectionState.Connected) return;
        while (isOpen(c)) {
            // A full buffer is doubled before reading, so Receive always has room.
            if (c.receiveLength == c.receiveBuffer.Length) Array.Resize(ref c.receiveBuffer, c.receiveBuffer.Length * 2);
            int n = c.socket.Receive(c.receiveBuffer, c.receiveLength, c.receiveBuffer.Length - c.receiveLength, SocketFlags.None, out SocketError error);
            if (error == SocketError.WouldBlock) return;
            if (error != SocketError.Success) {
                setState(c, ConnectionState.ProblemDetectedLocally);
                return;
            }
            // A successful read of zero bytes means the peer shut its side down.
            if (n == 0) {
                setState(c, ConnectionState.ClosedByPeer);
                return;
            }
            c.receiveLength += n;
            takeFrames(c);
        }
    }

    void takeFrames(Connection c) {
        int at = 0;
        // Cuts whole frames from the front of the buffer, with at marking where the next frame
        // starts.
        while (c.receiveLength - at >= FRAME_HEADER_SIZE) {
            int length = BinaryPrimitives.ReadInt32LittleEndian(c.receiveBuffer.AsSpan(at));
            // A negative length, or one over Steam's largest send size, fails the connection and
            // drops the buffered bytes.
            if (length < 0 || length > Steamworks.Constants.k_cbMaxSteamNetworkingSocketsMessageSizeSend) {
                setState(c, ConnectionState.ProblemDetectedLocally);
                c.receiveLength = 0;
                return;
            }
            ushort lane = BinaryPrimitives.ReadUInt16LittleEndian(c.receiveBuffer.AsSpan(at + 4));
            // A partial frame waits for more bytes, and at stays at its start.
            if (c.receiveLength - at - FRAME_HEADER_SIZE < length) break;
            if (lane == ACCEPTED_LANE) {
                if (c.state == ConnectionState.Connecting) setState(c, ConnectionState.Connected);
            } else {
                MessageWrapper message = allocateMessage(length);
                message.connection = new ConnectionId(NetworkingBackendType.NonSteam, c.handle);
                message.lane = lane;
                c.receiveBuffer.AsSpan(at + FRAME_HEADER_SIZE, length).CopyTo(new Span<byte>((void*)message.getDataIntPtr(), length));
                c.received.Enqueue(message.msgPtr);
            }
            at += FRAME_HEADER_SIZE + length;
        }
        // Moves the partial frame to the front of the buffer.
        Buffer.BlockCopy(c.receiveBuffer, at, c.receiveBuffer, 0, c.receiveLength - at);
        c.receiveLength -= at;
        /* room for the whole of a frame that is bigger than the buffer */
        if (c.receiveLength >= FRAME_HEADER_SIZE) {
            // For example, with a 64 KiB buffer and a 100000-byte message, frameSize is 100006,
            // and the buffer grows to that so the rest of the frame can arrive.
            int frameSize = FRAME_HEADER_SIZE + BinaryPrimitives.ReadInt32LittleEndian(c.receiveBuffer);
            if (frameSize > c.receiveBuffer.Length) Array.Resize(ref c.receiveBuffer, frameSize);
        }
    }
}
