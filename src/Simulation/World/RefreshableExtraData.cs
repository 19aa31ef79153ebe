// Respawning salvage: its parts (bit set = ready to take), what a part gives, and its refill and auto-close timers.
public struct RefreshableExtraData {
    public int maxAmount;
    public int amountPerPull;
    public InventoryItemPrototypeId givenItem;
    public ResearchId requiredId;
    public ulong nextRefreshTick;
    public ulong lastOpened;
    public ulong collected;
    public bool getCollected(int i) => ((collected >> i) & 1) != 0;
    public void setCollected(int i, bool value) { if (value) collected |= 1ul << i; else collected &= ~(1ul << i); }
}
