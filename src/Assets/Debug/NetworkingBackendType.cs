// Which backend a networking handle belongs to: Steam's sockets, or GNSNetworkBackend for connections by address.
public enum NetworkingBackendType {
    Steam,
    NonSteam,
}
