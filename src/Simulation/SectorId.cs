// The ship's sectors, in the order of Constants.sectorNames; None lies outside 0..7.
public enum SectorId : byte {
    Maintenance = 0,
    Cryogenics,
    Registry,
    Fabrication,
    Storage,
    LifeSupport,
    Nexus,
    Drives,
    None = 255,
}
