/*
 * Paints every MeshRenderer below this object with one of three materials chosen by HologramState,
 * and skips the work when the state has not changed.
 */
using System.Collections.Generic;
using UnityEngine;

public class HologramObjectTriState : MonoBehaviour
{
    public Material availableMaterial;
    public Material cantAffordMaterial;
    public Material lockedMaterial;

    MeshRenderer[] _renderers;
    bool _applied;
    HologramState _state;

    public void SetPlacementState(HologramState state, bool force = false)
    {
        // _applied makes the first call always paint, even when the state equals the default value
        // of _state.
        if (_applied && state == _state && !force) return;
        _applied = true;
        _state = state;

        if (_renderers == null)
            _renderers = GetComponentsInChildren<MeshRenderer>(true);

        var mat = MaterialFor(state);
        var scratch = new List<Material>();
        for (int r = 0; r < _renderers.Length; r++)
        {
            _renderers[r].GetSharedMaterials(scratch);
            for (int i = 0; i < scratch.Count; i++)
                scratch[i] = mat;
            _renderers[r].SetSharedMaterials(scratch);
        }
    }

    Material MaterialFor(HologramState state)
    {
        switch (state)
        {
            case HologramState.CantAfford: return cantAffordMaterial;
            case HologramState.Locked: return lockedMaterial;
            // Available and any other state not listed fall back to availableMaterial.
            default: return availableMaterial;
        }
    }
}
