// How PipeSlice.Evaluate cuts a pipe: a gap in the middle, one end trimmed back, or (too short to keep) the whole pipe.
public enum PipeSliceKind {
    Slice,
    TrimA,
    TrimB,
    RemoveAll,
}
