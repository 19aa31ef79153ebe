// Stackable crate: how many crates the stack holds.
public struct StackableExtraData {
    public byte stackSize;
    public byte maxStackSize;
}
