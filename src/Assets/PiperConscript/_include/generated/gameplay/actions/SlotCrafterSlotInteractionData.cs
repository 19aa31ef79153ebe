// Use one slot of a slot crafter.
public struct SlotCrafterSlotInteractionData {
    public PropNetworkIdentifier prop;
    public int slotIndex;

    public static implicit operator InputAction(SlotCrafterSlotInteractionData d) => new InputAction { type = InputActionType.SlotCrafterSlotInteraction, data = { slotCrafterSlotInteraction = d } };
}
