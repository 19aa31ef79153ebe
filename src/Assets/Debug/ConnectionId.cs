using System;
using Steamworks;

// A connection as the side that accepted it (or the sender of a message) sees it: the backend and its handle.
public struct ConnectionId : IEquatable<ConnectionId> {
    public NetworkingBackendType type;
    public uint handle; // Steam's HSteamNetConnection, or GNSNetworkBackend's own connection number

    public ConnectionId(HSteamNetConnection steamConnection) {
        type = NetworkingBackendType.Steam;
        handle = steamConnection.m_HSteamNetConnection;
    }

    public ConnectionId(NetworkingBackendType type, uint handle) {
        this.type = type;
        this.handle = handle;
    }

    public HSteamNetConnection steamConnection => new HSteamNetConnection(handle);

    public bool Equals(ConnectionId o) => type == o.type && handle == o.handle;
    public override bool Equals(object o) => o is ConnectionId c && Equals(c);
    public override int GetHashCode() => HashCode.Combine(type, handle);
    public static bool operator ==(ConnectionId a, ConnectionId b) => a.Equals(b);
    public static bool operator !=(ConnectionId a, ConnectionId b) => !a.Equals(b);
}
