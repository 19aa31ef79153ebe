// Area fluid source: how many sockets it anchors before research bonuses.
public struct AreaFluidSourceExtraData {
    public int baseCapacity;
}
