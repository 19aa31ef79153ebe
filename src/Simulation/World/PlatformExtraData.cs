// Platform segment: the segments before and after it in its chain, and whether it stands on the ground.
public struct PlatformExtraData {
    public PropHandle next;
    public PropHandle previous;
    public bool grounded;
}
