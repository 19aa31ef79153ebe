/*
 * Eases a shader float on this object's MeshRenderer toward the current state each frame, using a
 * new MaterialPropertyBlock.
 */
using UnityEngine;

public class MaterialPropertyContinuousIndicator : BaseContinuousIndicator
{
    public string propertyName;
    protected float progress;
    protected float lastProgress;

    public bool hardRewind;

    protected override void Deinitialize()
    {
        progress = 0;
        lastProgress = 0;
    }

    protected override void ApplyState()
    {
        // With hardRewind set, a drop in state snaps progress down at once instead of easing it
        // back.
        if (hardRewind && progress > state)
        {
            progress = state;
            lastProgress = state;
        }
    }

    private void Update()
    {
        // Each frame covers the fraction deltaTime of the remaining gap, so at 0.02 s per frame
        // progress goes from 0 to 0.02 toward a state of 1.
        progress = Mathf.Lerp(lastProgress, state, Time.deltaTime);
        lastProgress = progress;

        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat(propertyName, progress);
        GetComponent<MeshRenderer>().SetPropertyBlock(block);
    }
}
