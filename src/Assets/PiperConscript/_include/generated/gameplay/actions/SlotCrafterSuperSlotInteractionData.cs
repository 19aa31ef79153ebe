// Collect and refill every slot of a slot crafter (read back as slotCrafterSlotInteraction).
public struct SlotCrafterSuperSlotInteractionData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(SlotCrafterSuperSlotInteractionData d) => new InputAction { type = InputActionType.SlotCrafterSuperSlotInteraction, data = { slotCrafterSlotInteraction = new SlotCrafterSlotInteractionData { prop = d.prop } } };
}
