// Take an unpacker outlet's clusters.
public struct CollectUnpackerOutletData {
    public PropNetworkIdentifier prop;

    /// <summary>
    /// Leaves sequenceNumber and allocatorData zero: InputActionManager.add numbers the action, and
    /// applying it fills the allocator state.
    /// </summary>
    public static implicit operator InputAction(CollectUnpackerOutletData d) => new InputAction { type = InputActionType.CollectUnpackerOutlet, data = { collectUnpackerOutlet = d } };
}
