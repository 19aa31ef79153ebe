using UnityEngine;

// A rectangle of snap points on a surface, as SnapPlacerInteraction lays it out and SnapPointStore saves it: from origin,
// width along axisU and height along axisV (signed), a point every spacing; shifted puts the points at the cell centres.
public struct SnapPointSetData
{
    public Vector3 origin;
    public Vector3 normal;
    public Vector3 axisU;
    public Vector3 axisV;
    public float width;
    public float height;
    public float spacing;
    public bool shifted;
}
