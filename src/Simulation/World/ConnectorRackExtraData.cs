// Connector rack: its far end and how many of its connectors are in use.
public struct ConnectorRackExtraData {
    public Vec3f farPos;
    public byte activeCount;
}
