// The shared inventory: a count per item, and whether the HUD has shown it yet (set once the item is first held).
public unsafe struct Inventory {
    public const int SIZE = 64;
    fixed int counts[SIZE];
    fixed bool seen[SIZE];

    public int getCount(InventoryItemPrototypeId id) => counts[(int)id];

    public void setCount(InventoryItemPrototypeId id, int count) {
        counts[(int)id] = count;
        if (count > 0) seen[(int)id] = true;
    }

    public void adjustCount(InventoryItemPrototypeId id, int delta) => setCount(id, counts[(int)id] + delta);

    public bool getSeen(InventoryItemPrototypeId id) => seen[(int)id];
    public void setSeen(InventoryItemPrototypeId id, bool value) => seen[(int)id] = value;
}
