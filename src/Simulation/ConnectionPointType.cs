// What a connection point does: takes fluid in, puts it out, or passes it on (pipe joints; the hidden pair of a pass-through).
public enum ConnectionPointType : byte {
    Input = 0,
    Output,
    IntermediateConnection,
    HiddenIntermediateInner,
    HiddenIntermediateOuter,
}
