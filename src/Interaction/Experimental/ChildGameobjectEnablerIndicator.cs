/*
 * Activates or deactivates each direct child GameObject of this transform to match the state,
 * after the base state change runs.
 */
using UnityEngine;

public class ChildGameobjectEnablerIndicator : BaseIndicator
{
    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(true);
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(false);
    }
}
