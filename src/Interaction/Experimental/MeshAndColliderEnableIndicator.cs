/*
 * Adds a collider to the inherited mesh toggle: the base enables or disables the MeshRenderer,
 * then colliderTarget is enabled or disabled to match.
 */
using UnityEngine;

public class MeshAndColliderEnableIndicator : MeshEnableIndicator
{
    public Collider colliderTarget;

    protected override void Initialize()
    {
        // The assert message reads transform.parent, so this object needs a parent when Initialize
        // runs.
        Debug.Assert(colliderTarget != null,
            "MeshAndColliderEnablerIndicator: " + gameObject.name + " on " + transform.parent.gameObject.name +
            " has no collider set", gameObject);
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);

        colliderTarget.enabled = true;
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        colliderTarget.enabled = false;
    }
}
