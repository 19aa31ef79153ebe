// Implant reclaimer: the tick its reclamation began.
public struct ImplantReclaimerExtraData {
    public ulong tickOffset;
}
