/*
 * Places target at baseLocalPos plus endLocalOffset scaled by state, so a state of 0.5 gives half
 * the offset.
 */
using UnityEngine;

public class ContinuousToMovement : BaseContinuousIndicator
{
    public Vector3 endLocalOffset;
    public Vector3 baseLocalPos;

    public Transform target;

    protected override void ApplyState()
    {
        target.localPosition = baseLocalPos + endLocalOffset * state;
    }
}
