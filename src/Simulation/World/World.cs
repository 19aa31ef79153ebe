using System;
using System.Collections.Generic;
using System.IO;

// The simulation state: props, nodes and connection points in slabs (addressed by handles), WorldData, and caches
// derived from them (rebuilt by PropLogic.recalculate... each tick and after load; not saved).
// update() runs one tick (WorldTick); save()/load() turn the world into bytes and back.
public unsafe class World {
    public const int SAVE_MAGIC = 0x57525050; // "PPRW"

    public readonly PropAllocator props = new PropAllocator();
    public readonly NodeAllocator nodes = new NodeAllocator();
    public readonly ConnectionPointAllocator connectionPoints = new ConnectionPointAllocator();
    public WorldData data;
    public bool resetSyncerOnNextLoad;
    public int loadCount; // how many times load() replaced this world (NetworkManager rebuilds its allocator state)

    // every pipe once, upstream end first (NodeLogic.updateIfNeeded)
    public readonly HashSet<ConnectionPair> directedConnections = new HashSet<ConnectionPair>();
    public readonly List<PropHandle> goals = new List<PropHandle>();
    public readonly Dictionary<PropHandle, PropHandle> goalSinkToGoalMap = new Dictionary<PropHandle, PropHandle>();
    public readonly int[] maxDoorAccessLevelPerSector = new int[WorldData.SECTOR_COUNT];
    public readonly Dictionary<PropHandle, PropHandle> decrypterToServerMap = new Dictionary<PropHandle, PropHandle>();
    public readonly List<PropHandle> fridgeZones = new List<PropHandle>();
    public readonly Dictionary<PropHandle, PropHandle> coldNeederToZoneMap = new Dictionary<PropHandle, PropHandle>();
    public readonly List<PropHandle> areaFluidSources = new List<PropHandle>();
    public readonly Dictionary<PropHandle, PropHandle> areaFluidSourceOccupants = new Dictionary<PropHandle, PropHandle>();

    public World() {
        data.goalData.lifeSupportPointsRemaining = Constants.lifeSupportInitialTimeRemaining;
    }

    public Prop* get(PropHandle h) => props.get(h);
    public Node* get(NodeHandle h) => nodes.get(h);
    public ConnectionPoint* get(ConnectionPointHandle h) => connectionPoints.get(h);
    public Prop* tryGet(PropHandle h) => props.tryGet(h);
    public Node* tryGet(NodeHandle h) => nodes.tryGet(h);
    public ConnectionPoint* tryGet(ConnectionPointHandle h) => connectionPoints.tryGet(h);

    // null unless the handle is live and the prop is of that prototype
    public Prop* tryGet(PropHandle h, PropPrototypeId prototypeId) {
        Prop* prop = props.tryGet(h);
        return prop != null && prop->prototypeId == prototypeId ? prop : null;
    }

    public void free(PropHandle h) => props.free(h);

    // 0..7; every level with the debug access cheat
    public int getSectorAccessLevel(SectorId sector) {
        if (data.goalData.debugAccessCheat) return 7;
        return sector == SectorId.None ? 0 : data.sectorAccessLevels[(int)sector];
    }

    public void setSectorAccessLevel(SectorId sector, int level) {
        if (sector != SectorId.None) data.sectorAccessLevels[(int)sector] = level;
    }

    public int getHighestOpenedDoorAccessLevel(SectorId sector) =>
        sector == SectorId.None ? 0 : data.highestOpenedDoorAccessLevels[(int)sector];

    public void setHighestOpenedDoorAccessLevel(SectorId sector, int level) {
        if (sector != SectorId.None) data.highestOpenedDoorAccessLevels[(int)sector] = level;
    }

    public void update() => WorldTick.update(this);

    // Rebuilds what isn't saved: pipe flow, directedConnections and PropLogic's caches.
    public void recalculateDerived() {
        NodeLogic.updateIfNeeded(this);
        PropLogic.recalculateGoalAssignments(this);
        PropLogic.recalculateDecrypterAssignments(this);
        PropLogic.recalculateFridgeZoneAssignments(this);
        PropLogic.recalculateAreaFluidSourceAssignments(this);
        PropLogic.recalculateMaxDoorAccessLevels(this);
    }

    // Save file: magic, version (Constants.saveVersion), WorldData, then the prop, node and connection point slabs.
    public byte[] save() {
        var stream = new MemoryStream();
        using (var w = new BinaryWriter(stream)) {
            w.Write(SAVE_MAGIC);
            w.Write(Constants.saveVersion);
            w.Write(sizeof(WorldData));
            fixed (WorldData* d = &data) w.Write(new ReadOnlySpan<byte>(d, sizeof(WorldData)));
            props.write(w);
            nodes.write(w);
            connectionPoints.write(w);
        }
        return stream.ToArray();
    }

    // Replaces this world with a saved one. Only the current version can be read; migrate allows nothing older yet,
    // since no older layout is known here.
    public void load(byte[] bytes, bool migrate) {
        if (!TryReadSaveVersion(bytes, out int version, out _)) throw new InvalidDataException("not a Piper save");
        if (version != Constants.saveVersion) {
            throw new InvalidDataException($"save version {version} can't be loaded (this build reads {Constants.saveVersion}" +
                                           (migrate ? ", and has no migration from it)" : ")"));
        }
        using var r = new BinaryReader(new MemoryStream(bytes));
        r.ReadInt32();
        r.ReadInt32();
        if (r.ReadInt32() != sizeof(WorldData)) throw new InvalidDataException("WorldData layout differs from the save's");
        WorldData loaded = default;
        if (r.Read(new Span<byte>(&loaded, sizeof(WorldData))) != sizeof(WorldData)) throw new EndOfStreamException();
        props.read(r);
        nodes.read(r);
        connectionPoints.read(r);
        data = loaded;
        loadCount++;
        recalculateDerived();
    }

    // False if the bytes aren't a save; otherwise its version and the tick it was saved at.
    public static bool TryReadSaveVersion(byte[] bytes, out int version, out ulong currentTick) {
        version = 0;
        currentTick = 0;
        if (bytes == null || bytes.Length < 12 || BitConverter.ToInt32(bytes, 0) != SAVE_MAGIC) return false;
        version = BitConverter.ToInt32(bytes, 4);
        if (bytes.Length >= 20) currentTick = BitConverter.ToUInt64(bytes, 12);
        return true;
    }
}
