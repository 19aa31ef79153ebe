/*
 * Copies the indicator's on and off state into the bool parameter named animBoolName on the target
 * Animator.
 */
using UnityEngine;

public class ChangeAnimationBoolIndicator : BaseIndicator
{
    public Animator target;
    public string animBoolName = "default";

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(false);
        target.SetBool(animBoolName, true);
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(false);
        target.SetBool(animBoolName, false);
    }
}
