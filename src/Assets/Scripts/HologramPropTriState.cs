using UnityEngine;

// Three-state hologram renderer for data-driven placement.
// Used by HologramPlacementModeTrigger, which needs to show
// Available / CantAfford / Locked as the player's inventory and research change.
public class HologramPropTriState : HologramPropBase
{
    public Material availableMaterial;
    public Material cantAffordMaterial;
    public Material lockedMaterial;

    HologramState _state;

    protected override void OnHologramSpawned()
    {
        // Applies the stored state, so a state set before spawning shows once the hologram exists.
        ApplyMaterial(MaterialFor(_state));
    }

    public void SetPlacementState(HologramState newState)
    {
        if (newState == _state) return;
        _state = newState;
        // Before spawning, only the state is recorded.
        if (myRenderers != null)
            ApplyMaterial(MaterialFor(_state));
    }

    /// <summary>
    /// Every value other than CantAfford and Locked, including Available, uses availableMaterial.
    /// </summary>
    Material MaterialFor(HologramState state) => state switch
    {
        HologramState.CantAfford => cantAffordMaterial,
        HologramState.Locked => lockedMaterial,
        _ => availableMaterial
    };
}
