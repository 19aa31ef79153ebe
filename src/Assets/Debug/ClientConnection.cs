using Steamworks;

// The connection a client opened to a server: the backend and its handle (0: none).
public struct ClientConnection {
    public NetworkingBackendType type;
    public uint handle; // Steam's HSteamNetConnection, or GNSNetworkBackend's own connection number

    public ClientConnection(HSteamNetConnection steamConnection) {
        type = NetworkingBackendType.Steam;
        handle = steamConnection.m_HSteamNetConnection;
    }

    public ClientConnection(NetworkingBackendType type, uint handle) {
        this.type = type;
        this.handle = handle;
    }

    public HSteamNetConnection steamConn => new HSteamNetConnection(handle);
    public bool isInvalid => handle == 0;

    // the same connection as a ConnectionId, to send on it and to match its status changes
    public ConnectionId connectionId => new ConnectionId(type, handle);
}
