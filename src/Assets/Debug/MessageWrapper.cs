using System;
using Steamworks;

// A message in unmanaged memory (msgPtr), laid out as SteamNetworkingMessage_t: Steam's, and GNSNetworkBackend's,
// which keeps GameNetworkingSockets' same layout. Setting flags, connection and lane writes them into the message.
public unsafe struct MessageWrapper {
    public NetworkingBackendType type;
    public IntPtr msgPtr;

    SteamNetworkingMessage_t* msg => (SteamNetworkingMessage_t*)msgPtr;

    public PacketFlags flags {
        get => (PacketFlags)msg->m_nFlags;
        set => msg->m_nFlags = (int)value;
    }

    public ConnectionId connection {
        get => new ConnectionId(type, msg->m_conn.m_HSteamNetConnection);
        set => msg->m_conn = new HSteamNetConnection(value.handle);
    }

    public ushort lane {
        get => msg->m_idxLane;
        set => msg->m_idxLane = value;
    }

    public IntPtr getDataIntPtr() => msg->m_pData;
}
