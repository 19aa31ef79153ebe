using Steamworks;

// A set of connections whose messages are received together: the backend and its handle (0: Invalid).
public struct PollGroup {
    public static readonly PollGroup Invalid = default;

    public NetworkingBackendType type;
    public uint handle; // Steam's HSteamNetPollGroup, or GNSNetworkBackend's own poll group number

    public PollGroup(HSteamNetPollGroup steamPollGroup) {
        type = NetworkingBackendType.Steam;
        handle = steamPollGroup.m_HSteamNetPollGroup;
    }

    public PollGroup(NetworkingBackendType type, uint handle) {
        this.type = type;
        this.handle = handle;
    }

    public HSteamNetPollGroup steamPoll => new HSteamNetPollGroup(handle);
    public bool isInvalid => handle == 0;
}
