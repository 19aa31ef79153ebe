// One change a player asks of the world (80 bytes: sent, recorded and replayed as raw bytes). InputActionManager.add
// numbers it; allocatorData is the acting player's allocator state (playerIndex 0: this machine's player, filled in
// from the network manager when applied). Each XData payload converts to an InputAction of its type.
public struct InputAction {
    public int sequenceNumber;
    public InputActionType type;
    public AllocatorContextData allocatorData;
    public InputActionData data;
}
