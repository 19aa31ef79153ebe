// Sets up the game's static registries once, before anything else runs (PiperMain.init). Items first: building the
// prop prototypes writes into them. A second call does nothing.
public static class SystemInit {
    public static void init() {
        if (PropPrototypes.instance != null) return;
        FluidPrototypes.instance = new FluidPrototypes();
        InventoryItemPrototypes.instance = new InventoryItemPrototypes();
        PropPrototypes.instance = new PropPrototypes();
    }
}
