/*
 * Routes each networking call to one of two backend objects, chosen by the backend type tag on the
 * connection, poll group, socket or message passed in. Steam-tagged work goes to `steam` and
 * NonSteam-tagged work goes to `gns`; any other tag throws NotImplementedException. Connection
 * state changes from both backends are raised through one shared static event, so subscribers must
 * tell the sources apart themselves, as Server does by comparing listen sockets.
 */
using System;
using Steamworks;

public static class NetworkingBackend {

	/// <summary>
	/// Both backend fields start null and must be assigned before any call whose tag selects them,
	/// or the forwarded call throws NullReferenceException.
	/// </summary>
	public static SteamNetworkingBackend steam = null;
	public static GNSNetworkBackend gns = null;

	public static event Action<ConnectionStatusChangedEvent> connectionStatusChanged;
	/// <summary>
	/// Backends call this to raise connectionStatusChanged; with no subscribers the
	/// null-conditional invoke does nothing.
	/// </summary>
	internal static void fireConnectionStatusChanged(ConnectionStatusChangedEvent e) { connectionStatusChanged?.Invoke(e); }

	public static void closeConnection(ConnectionId c, string reason) {
		switch (c.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.closeConnection(c, reason);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.closeConnection(c, reason);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	public static void closeClientConnection(ClientConnection c, string reason) {
		switch (c.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.closeClientConnection(c, reason);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.closeClientConnection(c, reason);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	public static void closeListenSocket(ListenSocket s) {
		switch (s.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.closeListenSocket(s);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.closeListenSocket(s);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	public static void destroyPollGroup(PollGroup g) {
		switch (g.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.destroyPollGroup(g);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.destroyPollGroup(g);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	public static void acceptConnection(ConnectionId c) {
		switch (c.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.acceptConnection(c);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.acceptConnection(c);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	public static void setConnectionPollGroup(ConnectionId c, PollGroup g) {
		// The assertion rejects a connection and a poll group from different backends, because the
		// call can be forwarded to only one of them.
		SUtil.ReleaseAssert(c.type == g.type, "");
		switch (c.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.setConnectionPollGroup(c, g);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.setConnectionPollGroup(c, g);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// nLanes and both arrays are passed through unchanged; Server passes 2 lanes with priorities
	/// {0, 1} and weights {1, 1}.
	/// </summary>
	public static void configureConnectionLanes(ConnectionId c, int nLanes, Int32[] priorities, UInt16[] weights) {
		switch (c.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.configureConnectionLanes(c, nLanes, priorities, weights);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.configureConnectionLanes(c, nLanes, priorities, weights);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Returns the backend's int result unchanged; the pointers placed in outMessages are later
	/// read and released through readMessage and releaseMessage with the same backend type.
	/// </summary>
	public static int receiveMessagesOnPollGroup(PollGroup g, nint[] outMessages) {
		switch (g.type) {
		case NetworkingBackendType.Steam:
			return NetworkingBackend.steam.receiveMessagesOnPollGroup(g, outMessages);
		case NetworkingBackendType.NonSteam:
			return NetworkingBackend.gns.receiveMessagesOnPollGroup(g, outMessages);
		default:
			throw new NotImplementedException();
		}
	}

	public static int receiveMessagesOnConnection(ClientConnection c, nint[] outMessages) {
		switch (c.type) {
		case NetworkingBackendType.Steam:
			return NetworkingBackend.steam.receiveMessagesOnConnection(c, outMessages);
		case NetworkingBackendType.NonSteam:
			return NetworkingBackend.gns.receiveMessagesOnConnection(c, outMessages);
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// A raw message pointer carries no backend tag, so the caller names the backend explicitly and
	/// must name the one that produced the pointer.
	/// </summary>
	public static void readMessage(NetworkingBackendType b, nint msgPtr, out byte[] buffer, out int length, out ConnectionId sender) {
		switch (b) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.readMessage(msgPtr, out buffer, out length, out sender);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.readMessage(msgPtr, out buffer, out length, out sender);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Takes the backend explicitly for the same reason as readMessage.
	/// </summary>
	public static void releaseMessage(NetworkingBackendType b, nint msgPtr) {
		switch (b) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.releaseMessage(msgPtr);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.releaseMessage(msgPtr);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	public static MessageWrapper allocateMessage(NetworkingBackendType b, Int32 length) {
		switch (b) {
		case NetworkingBackendType.Steam:
			return NetworkingBackend.steam.allocateMessage(length);
		case NetworkingBackendType.NonSteam:
			return NetworkingBackend.gns.allocateMessage(length);
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Only messages[0] picks the backend, so the whole batch goes to that one backend whatever the
	/// other elements' tags are; the assertion guarantees messages[0] exists.
	/// </summary>
	public static void sendMessages(MessageWrapper[] messages) {
		SUtil.ReleaseAssert(messages.Length != 0, "");
		switch (messages[0].type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.sendMessages(messages);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.sendMessages(messages);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	public static void sendMessage(MessageWrapper message) {
		switch (message.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.sendMessage(message);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.sendMessage(message);
			break;
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// lane selects one of the lanes set up by configureConnectionLanes; Server uses lane 0 as
	/// unreliable and lane 1 as reliable.
	/// </summary>
	public static void sendBytes(ConnectionId c, byte[] buffer, Int32 length, Int32 lane, PacketFlags flags) {
		switch (c.type) {
		case NetworkingBackendType.Steam:
			NetworkingBackend.steam.sendBytes(c, buffer, length, lane, flags);
			break;
		case NetworkingBackendType.NonSteam:
			NetworkingBackend.gns.sendBytes(c, buffer, length, lane, flags);
			break;
		default:
			throw new NotImplementedException();
		}
	}
}
