// A connection's state as Steam's (and GameNetworkingSockets') ESteamNetworkingConnectionState names it.
public enum ConnectionState {
    None,
    Connecting,
    FindingRoute,
    Connected,
    ClosedByPeer,
    ProblemDetectedLocally,
    Other,
}
