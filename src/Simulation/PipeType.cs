// Pipe sizes (Constants.pipeTypeRadii); connection points join only pipes of their own size.
public enum PipeType : byte {
    Normal = 0,
    Small,
    Big,
}
