using System;
using Steamworks;

// A socket a server listens on for connections: the backend and its handle (0: Invalid).
public struct ListenSocket : IEquatable<ListenSocket> {
    public static readonly ListenSocket Invalid = default;

    public NetworkingBackendType type;
    public uint handle; // Steam's HSteamListenSocket, or GNSNetworkBackend's own listen socket number

    public ListenSocket(HSteamListenSocket steamListenSocket) {
        type = NetworkingBackendType.Steam;
        handle = steamListenSocket.m_HSteamListenSocket;
    }

    public ListenSocket(NetworkingBackendType type, uint handle) {
        this.type = type;
        this.handle = handle;
    }

    public HSteamListenSocket steamListen => new HSteamListenSocket(handle);
    public bool isInvalid => handle == 0;

    public bool Equals(ListenSocket o) => type == o.type && handle == o.handle;
    public override bool Equals(object o) => o is ListenSocket s && Equals(s);
    public override int GetHashCode() => HashCode.Combine(type, handle);
    public static bool operator ==(ListenSocket a, ListenSocket b) => a.Equals(b);
    public static bool operator !=(ListenSocket a, ListenSocket b) => !a.Equals(b);
}
