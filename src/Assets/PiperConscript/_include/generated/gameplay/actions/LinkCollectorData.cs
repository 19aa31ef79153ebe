// Link a collector to a scrubber.
public struct LinkCollectorData {
    public PropNetworkIdentifier collector;
    public PropNetworkIdentifier scrubber;

    public static implicit operator InputAction(LinkCollectorData d) => new InputAction { type = InputActionType.LinkCollector, data = { linkCollector = d } };
}
