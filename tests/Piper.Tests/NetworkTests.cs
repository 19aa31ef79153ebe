/*
 * Tests real loopback networking, polling instead of blocking: freePort picks a port, and until
 * repeats a step until a condition holds or 10 s pass. The first test drives one GNSNetworkBackend
 * directly: listen, connect, accept, send four messages of varied size, read them through a poll
 * group, then close. The second runs a Server and a Client, each on its own backend, in one
 * process. Before each side's update it swaps the global backend, player id, world and network
 * manager, so both sides can share the single PiperMain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// Multiplayer over loopback: the GNS backend's connections, and a Server and a Client in one process. In the "PiperMain"
// collection: the tests set the global PiperMain.p.game and NetworkingBackend.gns.
[Collection("PiperMain")]
public unsafe class NetworkTests {
    /// <summary>
    /// Binding to port 0 lets the system choose a free port; the listener is stopped right away so
    /// the backend can bind that port itself.
    /// </summary>
    static ushort freePort() {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // calls step until done holds, for at most 10 s
    static bool until(Action step, Func<bool> done) {
        // Returns false on timeout, so a wrapping Assert.True fails rather than hanging the test
        // run.
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 10000) {
            step();
            if (done()) return true;
            Thread.Sleep(1);
        }
        return false;
    }

    [Fact]
    public void gnsKeepsMessagesWholeAndInOrderAndReportsAClose() {
        var events = new List<ConnectionStatusChangedEvent>();
        // Kept in a variable so that the same delegate can be unsubscribed in finally.
        Action<ConnectionStatusChangedEvent> record = e => events.Add(e);
        NetworkingBackend.connectionStatusChanged += record;
        var gns = new GNSNetworkBackend();
        try {
            ushort port = freePort();
            ListenSocket listenSocket = gns.createListenSocketIP(port);
            PollGroup pollGroup = gns.createPollGroup();
            ClientConnection client = gns.connectByIP("127.0.0.1", port);
            // The server side first sees the incoming connection as Connecting on its listen
            // socket.
            Assert.True(until(gns.runCallbacks, () => events.Any(e => e.listenSocket == listenSocket && e.newState == ConnectionState.Connecting)));
            // The server's own id for the connection comes from that event, not from the client's
            // connection id.
            ConnectionId server = events.First(e => e.listenSocket == listenSocket).connection;
            gns.acceptConnection(server);
            // Messages are read only through the poll group, so the accepted connection must be
            // joined to it before anything is received.
            gns.setConnectionPollGroup(server, pollGroup);
            Assert.True(until(gns.runCallbacks, () => events.Any(e => e.connection == client.connectionId && e.newState == ConnectionState.Connected)));

            // A fixed seed makes the payloads the same on every run.
            var random = new System.Random(5);
            var sent = new List<byte[]>();
            // Sizes include an empty message and one of 70000 bytes.
            foreach (int size in new[] { 1, 0, 70000, 3 }) {
                var bytes = new byte[size];
                random.NextBytes(bytes);
                sent.Add(bytes);
                // Sent with the Unreliable flag, yet the test still expects all four messages,
                // whole and in order.
                gns.sendBytes(client.connectionId, bytes, size, 0, PacketFlags.Unreliable);
            }
            var received = new List<byte[]>();
            // At most two messages are returned per call, so the loop gathers them over several
            // polls.
            var messages = new nint[2];
            Assert.True(until(() => {
                int n = gns.receiveMessagesOnPollGroup(pollGroup, messages);
                for (int i = 0; i < n; i++) {
                    // Only the first length bytes of the buffer are kept, and each message is
                    // released once it has been read.
                    gns.readMessage(messages[i], out byte[] buffer, out int length, out ConnectionId sender);
                    gns.releaseMessage(messages[i]);
                    Assert.Equal(server, sender);
                    received.Add(buffer.Take(length).ToArray());
                }
            }, () => received.Count == sent.Count));
            // Compares the two lists element by element and byte by byte, so order matters.
            Assert.Equal(sent, received);

            gns.closeClientConnection(client, "done");
            // Closing from the client shows up on the server's connection as ClosedByPeer.
            Assert.True(until(gns.runCallbacks, () => events.Any(e => e.connection == server && e.newState == ConnectionState.ClosedByPeer)));
        } finally {
            NetworkingBackend.connectionStatusChanged -= record;
            gns.cleanup();
        }
    }

    [Fact]
    public void aClientLoadsTheServersWorldAndItsActionsReachTheServer() {
        SystemInit.init();
        PiperGame game = TestGame.game();
        // Keeps any settings already set by an earlier test and creates them only if absent.
        PiperMain.p.settings ??= new Settings();
        var host = new NetUid(Guid.NewGuid());
        var joiner = new NetUid(Guid.NewGuid());

        var serverWorld = new World();
        serverWorld.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 7);
        // The host takes slot 0, so the joiner is expected in slot 1.
        serverWorld.data.players.set(0, new PlayerData(host, "host", null)); // as single player left it
        var serverActions = new InputActionManager();
        var clientWorld = new World();
        var clientActions = new InputActionManager();

        // Two backends, one per side, as in two processes. Only the server's runs its callbacks: the server asserts
        // that every status change comes from its listen socket, so it mustn't see the client's own connection.
        GNSNetworkBackend previousGns = NetworkingBackend.gns;
        // The client's address is built from this same port.
        var serverGns = new GNSNetworkBackend { listenPortOverride = freePort() };
        var clientGns = new GNSNetworkBackend();
        // Server and Client are each constructed while their own backend and player id are the
        // globals.
        NetworkingBackend.gns = serverGns;
        PiperMain.p.settings.playerId = host;
        var server = new Server();
        NetworkingBackend.gns = clientGns;
        PiperMain.p.settings.playerId = joiner;
        var client = new Client("127.0.0.1:" + serverGns.listenPortOverride);

        // One round: the server runs callbacks and updates with its globals, then the client
        // updates with its own.
        void step() {
            NetworkingBackend.gns = serverGns;
            PiperMain.p.settings.playerId = host;
            game.world = serverWorld;
            game.networkManager = server;
            serverGns.runCallbacks();
            server.update(serverWorld, serverActions);

            NetworkingBackend.gns = clientGns;
            PiperMain.p.settings.playerId = joiner;
            game.world = clientWorld;
            game.networkManager = client;
            client.update(clientWorld, clientActions);
        }

        Prop* platformAt(World w, Vector3 position) =>
            new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.Platform, position = position }.tryGet(w);

        try {
            // Waits until the client has received and loaded the server's world.
            Assert.True(until(step, client.hasLoadedWorld));
            // The 7 Obtainium set only on the server arrived in the client's copy.
            Assert.Equal(7, clientWorld.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
            int slot = serverWorld.data.players.indexOf(joiner);
            Assert.Equal(1, slot);
            Assert.Equal(slot, clientWorld.data.players.indexOf(joiner));
            // Exactly one client is connected.
            Assert.Equal(1, server.connectedClientCount);

            // Queued on the client's action manager; it reaches the server only through the steps.
            clientActions.add(new PlacePropData { propPrototypeId = PropPrototypeId.Platform, position = new Vector3(1, 2, 3) });
            Assert.True(until(step, () => platformAt(serverWorld, new Vector3(1, 2, 3)) != null));
            // The server records the joiner's slot on the platform it placed.
            Assert.Equal(slot, platformAt(serverWorld, new Vector3(1, 2, 3))->slabHeader.playerIndex);
            // The same placement also reached the client's own world.
            Assert.True(platformAt(clientWorld, new Vector3(1, 2, 3)) != null);
        } finally {
            // The client is disposed while its backend is still the global, as the last step left
            // it; the server's backend is swapped in for the server's disposal.
            client.Dispose();
            NetworkingBackend.gns = serverGns;
            server.Dispose();
            serverGns.cleanup();
            clientGns.cleanup();
            // Restores the backend that other tests in the collection expect.
            NetworkingBackend.gns = previousGns;
        }
    }
}
