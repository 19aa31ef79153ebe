// Everything about the world that isn't a prop, node or connection point; saved as raw bytes.
// dirty: changed since the last save. decrypterDirty/unpackerDirty: the tick should re-check access servers/unpackers now.
public unsafe struct WorldData {
    public const int SECTOR_COUNT = 8;

    public ulong currentTick;
    public bool dirty;
    public bool decrypterDirty;
    public bool unpackerDirty;
    public Inventory inventory;
    public ResearchData researchData;
    public ResearchNodesBuilt researchNodesBuilt;
    public GoalData goalData;
    public PlayerDataList players;
    public ulong humansWasted;
    public int pipeMetres;
    public fixed int sectorAccessLevels[SECTOR_COUNT];
    public fixed int highestOpenedDoorAccessLevels[SECTOR_COUNT];
}
