using UnityEngine;

public class PlacementOnLineProvider : PlacementTargetProvider
{
    public Transform start;
    public Transform end;

    public override Vector3 GetPlacementPosition(Vector3 hitPoint)
    {
        Vector3 line = end.position - start.position;
        // start and end must not coincide, or the denominator is 0.
        float t = Vector3.Dot(hitPoint - start.position, line) / Vector3.Dot(line, line); //position between 0 and 1 on line
        // Clamping keeps the result on the segment. For example, t = 1.4 snaps to end.
        t = Mathf.Clamp01(t);
        return start.position + line * t; // snap to a point on the segment from start to end.
    }
}
