/*
 * Forwards each state change, with the same skip flag, to every other BaseIndicator on this object
 * and its descendants.
 */
using UnityEngine;

public class MultiIndicator : BaseIndicator
{
    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        // The list is gathered again on every call, so indicators added later are included, while
        // inactive ones are left out by GetComponentsInChildren's default.
        var baseIndicators = GetComponentsInChildren<BaseIndicator>();

        foreach (var indicator in baseIndicators)
            if (indicator != this)
                indicator.SetState(true, skip);
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        var baseIndicators = GetComponentsInChildren<BaseIndicator>();

        foreach (var indicator in baseIndicators)
            if (indicator != this)
                indicator.SetState(false, skip);
    }
}
