using System;
using System.Diagnostics;

// Runs the world for this machine: each fixed tick update() writes the players' data into the world, applies the queued
// input actions and steps the world. SingleplayerNetworkManager alone, Server and Client in multiplayer.
// allocatorContextData is this machine's player's allocator state: its player slot and next generations.
public abstract class NetworkManager : IDisposable {
    public AllocatorContextData allocatorContextData;

    World allocatorWorld;
    int allocatorLoadCount = -1;

    public abstract void update(World world, InputActionManager inputActionManager);

    public abstract bool isPlayerOnline(NetUid playerId);

    public virtual void Dispose() { }

    // Milliseconds on a monotonic clock, for timeouts and send intervals.
    protected static long getTimeMs() => Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;

    // Writes playerData over the slot already holding that player; false if no slot does.
    protected bool updatePlayerData(World world, PlayerData playerData) {
        if (playerData.id == NetUid.Empty) return false;
        int i = world.data.players.indexOf(playerData.id);
        if (i < 0) return false;
        world.data.players.set(i, playerData);
        return true;
    }

    // Once this machine's player has a slot, and again after the world is loaded or the slot changes, takes the
    // allocator state from the world, so that new handles never repeat the generations that player's objects use.
    protected void loadAllocatorStateIfNeeded(World world) {
        int slot = world.data.players.indexOf(PiperMain.p.game.playerId);
        if (slot < 0) return;
        if (world == allocatorWorld && world.loadCount == allocatorLoadCount && slot == allocatorContextData.playerIndex) return;
        allocatorContextData = SystemSync.buildAllocatorContext(world, slot).data;
        allocatorWorld = world;
        allocatorLoadCount = world.loadCount;
    }
}
