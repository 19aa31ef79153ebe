/*
 * Two-material hologram: spawning shows the correct material, and SetState toggles correct and
 * wrong on change.
 */
using UnityEngine;

public class HologramProp : HologramPropBase
{
    public Material correctMaterial;
    public Material wrongMaterial;

    private bool state;

    protected override void OnHologramSpawned()
    {
        state = true;
        ApplyMaterial(correctMaterial);
    }

    protected override void OnHologramDestroyed()
    {
        state = false;
    }

    // Binary on/off for data-driven placement
    public virtual void SetState(bool newState)
    {
        if (newState == state) return;
        state = newState;
        // myRenderers is null between destroy and the next spawn, so only the flag changes then.
        if (myRenderers != null)
            ApplyMaterial(state ? correctMaterial : wrongMaterial);
    }
}
