// Unpacker platform: its cycle timer, the effort and length of the running cycle, the unpacked resources waiting for outlets, and why it idles.
public struct UnpackerPlatformExtraData {
    public ulong nextUnpackTick;
    public bool cycleRunning;
    public bool idleNoOutlet;
    public bool idleNoCrates;
    public int lastEffort;
    public int lastCycleLength;
    public int resourcesStored;
}
