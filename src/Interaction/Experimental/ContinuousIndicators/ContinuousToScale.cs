/*
 * Scale is baseScale plus scaleMod times (endScale - startScale) times state; with start 1, end 3
 * and state 0.5, the factor is 1.
 */
using UnityEngine;

public class ContinuousToScale : BaseContinuousIndicator
{
    public Vector3 baseScale;
    public float startScale;
    public float endScale;
    public Vector3 scaleMod;

    public Transform target;

    protected override void ApplyState()
    {
        target.localScale = baseScale + scaleMod * ((endScale - startScale) * state);
    }
}
