/*
 * Wraps Steamworks networking sockets behind the project's backend-neutral handles (ListenSocket,
 * PollGroup, ConnectionId, ClientConnection, MessageWrapper). setup must run first: it starts
 * relay access, registers a callback that republishes Steam connection-status changes through
 * NetworkingBackend, and sets global buffer and rate limits; cleanup disposes that callback. Every
 * method taking one of the wrapper types first release-asserts it is tagged Steam. Received
 * messages are copied into managed arrays by readMessage and then freed with releaseMessage;
 * outgoing ones are allocated natively, filled and handed to SendMessages.
 */
using Steamworks;
using System;
using System.Linq;
using System.Net;

public class SteamNetworkingBackend
{
    /// <summary>
    /// Holds the status-change registration between setup and cleanup; cleanup disposes it, so it
    /// needs setup to have run.
    /// </summary>
    Callback<SteamNetConnectionStatusChangedCallback_t> steamCallback;

    /// <summary>
    /// Steam states without their own case here fall into ConnectionState.Other.
    /// </summary>
    static ConnectionState mapState(ESteamNetworkingConnectionState s) => s switch
    {
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_None => ConnectionState.None,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting => ConnectionState.Connecting,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_FindingRoute => ConnectionState.FindingRoute,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected => ConnectionState.Connected,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer => ConnectionState.ClosedByPeer,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally => ConnectionState.ProblemDetectedLocally,
        _ => ConnectionState.Other,
    };

    void steamForwardCallback(SteamNetConnectionStatusChangedCallback_t data)
    {
        // Steam's invalid listen-socket handle is mapped to ListenSocket.Invalid so consumers
        // compare against the project's own value rather than a raw Steam handle.
        NetworkingBackend.fireConnectionStatusChanged(new ConnectionStatusChangedEvent
        {
            BackendType = NetworkingBackendType.Steam,
            connection = new ConnectionId(data.m_hConn),
            listenSocket = data.m_info.m_hListenSocket == HSteamListenSocket.Invalid ? ListenSocket.Invalid : new ListenSocket(data.m_info.m_hListenSocket),
            oldState = mapState(data.m_eOldState),
            newState = mapState(data.m_info.m_eState),
        });
    }

    public void setup()
    {
        // Starts Steam relay network initialization up front instead of on first P2P use.
        SteamNetworkingUtils.InitRelayNetworkAccess();
        // The returned registration must be kept alive for status changes to keep reaching
        // steamForwardCallback, hence the field.
        steamCallback = Callback<SteamNetConnectionStatusChangedCallback_t>.Create(steamForwardCallback);

        // Raise Steamworks's buffer and send rate limits.
        const int generous = 100 * 1024 * 1024; // 100 MB
        // Used as both SendRateMin and SendRateMax, which pins the send rate at 256 KB per second
        // instead of letting Steam vary it.
        const int normal = 256 * 1024;          // 256 KB
        const int maxQueuedMessages = 10000;
        // These are global defaults, so they need to be set before sockets and connections are
        // created.
        SteamNetworkingUtils.SetGlobalConfigValueInt32(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendBufferSize, generous);
        SteamNetworkingUtils.SetGlobalConfigValueInt32(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMin, normal);
        SteamNetworkingUtils.SetGlobalConfigValueInt32(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMax, normal);
        SteamNetworkingUtils.SetGlobalConfigValueInt32(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferSize, generous);
        SteamNetworkingUtils.SetGlobalConfigValueInt32(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferMessages, maxQueuedMessages);
    }

    public void cleanup()
    {
        // Setting the field to null afterwards lets a later setup register again.
        steamCallback.Dispose();
        steamCallback = null;
    }

    public ListenSocket createListenSocketIP(ushort port)
    {
        SteamNetworkingIPAddr localAddress = new SteamNetworkingIPAddr();
        // Clear zeroes the address, so only the port is set and the socket listens on every local
        // interface.
        localAddress.Clear();
        localAddress.m_port = port;
        // No per-socket options are passed, so the global values from setup apply.
        return new ListenSocket(SteamNetworkingSockets.CreateListenSocketIP(ref localAddress, 0, null));
    }

    public ListenSocket createListenSocketP2P(int virtualPort)
    {
        return new ListenSocket(SteamNetworkingSockets.CreateListenSocketP2P(virtualPort, 0, null));
    }

    public PollGroup createPollGroup()
    {
        return new PollGroup(SteamNetworkingSockets.CreatePollGroup());
    }

    public ClientConnection connectByIP(string addressString, ushort port)
    {
        // Resolves the name (a literal address also works) and takes the first IPv4 result; First
        // throws InvalidOperationException when none is returned.
        byte[] addressBytes = Dns.GetHostAddresses(addressString).First(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).GetAddressBytes();
        Array.Reverse(addressBytes);
        uint ipv4 = BitConverter.ToUInt32(addressBytes, 0);
        SteamNetworkingIPAddr serverAddr = new SteamNetworkingIPAddr();
        serverAddr.SetIPv4(ipv4, port);
        return new ClientConnection(SteamNetworkingSockets.ConnectByIPAddress(ref serverAddr, 0, null));
    }

    public ClientConnection connectP2P(SteamNetworkingIdentity identity, int virtualPort)
    {
        return new ClientConnection(SteamNetworkingSockets.ConnectP2P(ref identity, virtualPort, 0, null));
    }

    public void closeListenSocket(ListenSocket s)
    {
        // The tag check keeps a handle from another backend from reaching Steam's API.
        SUtil.ReleaseAssert(s.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.CloseListenSocket(s.steamListen);
    }

    public void destroyPollGroup(PollGroup g)
    {
        SUtil.ReleaseAssert(g.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.DestroyPollGroup(g.steamPoll);
    }

    public void closeConnection(ConnectionId c, string reason)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        // Reason code 0 with linger off, so unsent reliable data is not flushed before the
        // connection closes.
        SteamNetworkingSockets.CloseConnection(c.steamConnection, 0, reason, false);
    }

    public void closeClientConnection(ClientConnection c, string reason)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.CloseConnection(c.steamConn, 0, reason, false);
    }

    public void acceptConnection(ConnectionId c)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        EResult r = SteamNetworkingSockets.AcceptConnection(c.steamConnection);
        // A failed accept is fatal here rather than reported to the caller.
        SUtil.ReleaseAssert(r == EResult.k_EResultOK, "acceptConnection failed: " + r.ToString());
    }

    public void setConnectionPollGroup(ConnectionId c, PollGroup g)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam && g.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.SetConnectionPollGroup(c.steamConnection, g.steamPoll);
    }

    public void configureConnectionLanes(ConnectionId c, int nLanes, int[] lanePriorities, ushort[] laneWeights)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        // lanePriorities and laneWeights each need nLanes entries; any result other than OK is
        // fatal.
        EResult r = SteamNetworkingSockets.ConfigureConnectionLanes(c.steamConnection, nLanes, lanePriorities, laneWeights);
        SUtil.ReleaseAssert(r == EResult.k_EResultOK, "configureConnectionLanes failed: " + r.ToString());
    }

    public int receiveMessagesOnPollGroup(PollGroup g, IntPtr[] outMessages)
    {
        SUtil.ReleaseAssert(g.type == NetworkingBackendType.Steam);
        // Fills outMessages up to its length and returns the count; each returned pointer goes
        // through readMessage and then releaseMessage.
        return SteamNetworkingSockets.ReceiveMessagesOnPollGroup(g.steamPoll, outMessages, outMessages.Length);
    }

    public int receiveMessagesOnConnection(ClientConnection c, IntPtr[] outMessages)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        return SteamNetworkingSockets.ReceiveMessagesOnConnection(c.steamConn, outMessages, outMessages.Length);
    }

    public void readMessage(IntPtr msgPtr, out byte[] buffer, out int length, out ConnectionId sender)
    {
        // Copying the payload into a managed array means the native message can be released right
        // after; buffer.Length equals length.
        SteamNetworkingMessage_t msg = SteamNetworkingMessage_t.FromIntPtr(msgPtr);

        buffer = new byte[msg.m_cbSize];
        unsafe
        {
            fixed (byte* fixedBuffer = buffer)
            {
                NativeFuncs.memcpy((IntPtr)fixedBuffer, msg.m_pData, msg.m_cbSize);
            }
        }
        length = msg.m_cbSize;
        sender = new ConnectionId(msg.m_conn);
    }

    public void releaseMessage(IntPtr msgPtr)
    {
        // The buffer from readMessage stays valid after this because it is a separate copy.
        SteamNetworkingMessage_t.Release(msgPtr);
    }

    public MessageWrapper allocateMessage(int length)
    {
        // Steam allocates a native message with a payload of length bytes; the caller fills in
        // connection, flags, lane and data before sending.
        return new MessageWrapper
        {
            type = NetworkingBackendType.Steam,
            msgPtr = SteamNetworkingUtils.AllocateMessage(length),
        };
    }

    public void sendMessages(MessageWrapper[] messages)
    {
        // Gathers native pointers for one batched SendMessages call; Steam takes ownership of the
        // messages, so none may be released or reused afterwards.
        IntPtr[] ptrs = new IntPtr[messages.Length];
        for (int i = 0; i < messages.Length; i++)
        {
            SUtil.ReleaseAssert(messages[i].type == NetworkingBackendType.Steam);
            ptrs[i] = messages[i].msgPtr;
        }
        long[] outMessageNumberOrResults = new long[messages.Length];
        SteamNetworkingSockets.SendMessages(messages.Length, ptrs, outMessageNumberOrResults);
    }

    public void sendMessage(MessageWrapper message)
    {
        SUtil.ReleaseAssert(message.type == NetworkingBackendType.Steam);
        long[] outMessageNumberOrResults = new long[1];
        SteamNetworkingSockets.SendMessages(1, new[] { message.msgPtr }, outMessageNumberOrResults);
    }

    public void sendBytes(ConnectionId c, byte[] buffer, int length, int lane, PacketFlags flags)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);

        // alloc with steam api, copy in the bytes
        MessageWrapper msg = allocateMessage(length);
        msg.flags = flags;
        msg.connection = c;
        // Narrowed to ushort, so values above 65535 wrap, e.g. 65536 becomes lane 0.
        msg.lane = (ushort)lane;
        unsafe
        {
            fixed (byte* fixedBuffer = buffer)
            {
                // Copies only the first length bytes, so buffer may be larger than the message but
                // must hold at least length bytes.
                NativeFuncs.memcpy(msg.getDataIntPtr(), (IntPtr)fixedBuffer, length);
            }
        }

        // From here the native message belongs to Steam and msg must not be used again.
        sendMessage(msg);
    }
}
