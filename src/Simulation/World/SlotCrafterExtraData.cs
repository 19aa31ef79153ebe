// Slot crafter: the chosen recipe, its slots (input paid / output ready bits), the craft timer and a Collector's Scrubber link.
public struct SlotCrafterExtraData {
    public int recipe;
    public int slotCount;
    public uint inputs;
    public uint outputs;
    public ulong nextMakeTick;
    public bool scrubberLinked;
    public Vec3f linkedScrubberPos;
    public bool getInput(int i) => ((inputs >> i) & 1) != 0;
    public void setInput(int i, bool value) { if (value) inputs |= 1u << i; else inputs &= ~(1u << i); }
    public bool getOutput(int i) => ((outputs >> i) & 1) != 0;
    public void setOutput(int i, bool value) { if (value) outputs |= 1u << i; else outputs &= ~(1u << i); }
}
