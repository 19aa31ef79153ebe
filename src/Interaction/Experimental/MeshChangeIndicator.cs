/*
 * Swaps the target MeshFilter between onMesh and the mesh it held at Initialize; that captured
 * mesh overwrites any offMesh set beforehand.
 */
using UnityEngine;

public class MeshChangeIndicator : BaseIndicator
{
    public Mesh onMesh;
    public Mesh offMesh;
    public MeshFilter target;

    protected override void Initialize()
    {
        offMesh = target.mesh;
    }

    protected override void SetStateOn(bool skip = false)
    {
        target.mesh = onMesh;
        base.SetStateOn(skip);
    }

    protected override void SetStateOff(bool skip = false)
    {
        target.mesh = offMesh;
        base.SetStateOff(skip);
    }
}
