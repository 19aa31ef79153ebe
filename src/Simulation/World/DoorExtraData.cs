// Door: the access it needs (sector level, item to hack with), whether it is open, and its control panels.
public struct DoorExtraData {
    public SectorId sector;
    public InventoryItemPrototypeId requiredItem;
    public bool doorOpen;
    public bool panel1Active;
    public bool panel2Active;
    public int accessLevel;
    public Vec3f panel1Pos;
    public Vec3f panel1Rot;
    public Vec3f panel2Pos;
    public Vec3f panel2Rot;

    // a door without control panels is opened at the door itself
    public bool opensDirectly => !panel1Active && !panel2Active;

    public bool hasSufficientAccess(World world) =>
        sector == SectorId.None || accessLevel <= 0 || world.getSectorAccessLevel(sector) >= accessLevel;
}
