using UnityEngine;

// PipeSlice.Evaluate's answer: the new pipe ends s1 (on a's side) and s2 (on b's side), the removed span, and the
// Obtainium the cut gives back (negative: costs).
public struct PipeSliceResult {
    public Vec3f s1;
    public Vec3f s2;
    public PipeSliceKind kind;
    public Vector3 removedFrom;
    public Vector3 removedTo;
    public int obtainiumDelta;
}
