// Unpacker outlet: Clusters waiting to be collected.
public struct UnpackerOutletExtraData {
    public int maxStored;
    public int currentStored;
}
