// A connection went from oldState to newState; listenSocket is the socket it came in on (Invalid for one this side opened).
public struct ConnectionStatusChangedEvent {
    public NetworkingBackendType BackendType;
    public ConnectionId connection;
    public ListenSocket listenSocket;
    public ConnectionState oldState;
    public ConnectionState newState;
}
