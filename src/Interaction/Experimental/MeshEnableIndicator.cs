/*
 * Shows the target MeshRenderer in the on state and hides it in the off state, before the base
 * state change runs.
 */
using UnityEngine;

public class MeshEnableIndicator : BaseIndicator
{
    public MeshRenderer target;

    protected override void SetStateOn(bool skip = false)
    {
        target.enabled = true;
        base.SetStateOn(skip);
    }

    protected override void SetStateOff(bool skip = false)
    {
        target.enabled = false;
        base.SetStateOff(skip);
    }
}
