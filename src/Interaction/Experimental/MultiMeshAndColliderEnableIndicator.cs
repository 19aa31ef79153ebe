/*
 * Enables or disables both the Collider and the MeshRenderer on each GameObject in targets to
 * match the state, after the base state change runs. A target that lacks one of these components
 * skips that part, and only the first Collider found on each object is changed.
 */
using UnityEngine;

public class MultiMeshAndColliderEnableIndicator : BaseIndicator
{
    public GameObject[] targets;

    protected override void Initialize()
    {
        // An empty targets array only logs through the assert, and the loops then do nothing; the
        // message also reads transform.parent.
        Debug.Assert(targets.Length > 0,
            "MultiMeshAndColliderEnablerIndicator: " + gameObject.name + " on " + transform.parent.gameObject.name +
            " needs targets", gameObject);
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        foreach (var target in targets)
        {
            var col = target.GetComponent<Collider>();
            var mr = target.GetComponent<MeshRenderer>();
            if (col != null) col.enabled = true;
            if (mr != null) mr.enabled = true;
        }
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        foreach (var target in targets)
        {
            var col = target.GetComponent<Collider>();
            var mr = target.GetComponent<MeshRenderer>();
            if (col != null) col.enabled = false;
            if (mr != null) mr.enabled = false;
        }
    }
}
