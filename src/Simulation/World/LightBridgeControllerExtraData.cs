// Light bridge controller: the bridge, the access it needs and whether it is on. Must not outgrow DoorExtraData.
public struct LightBridgeControllerExtraData {
    public Vec3f bridgePos;
    public SectorId sector;
    public bool active;
    public int accessLevel;

    public bool hasSufficientAccess(World world) =>
        sector == SectorId.None || accessLevel <= 0 || world.getSectorAccessLevel(sector) >= accessLevel;
}
