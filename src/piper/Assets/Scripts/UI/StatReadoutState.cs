// How a StatReadoutElement (or a screen entry styled like one) colours its value
public enum StatReadoutState
{
    Normal,
    Warning,
    Danger,
}
