/*
 * Swaps a material on the target's MeshRenderer between onMaterial and offMaterial as the state
 * changes, after the base state change runs. With materialIndex at -1 the renderer's main material
 * is replaced. Otherwise only that slot of the material list is replaced and the other slots are
 * written back unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialChangeIndicator : BaseIndicator
{
    private MeshRenderer _stateRenderer;
    public Material onMaterial;
    public Material offMaterial;
    /// <summary>
    /// A value of -1 selects the main material; any other value must be a valid slot index, or the
    /// list indexer throws.
    /// </summary>
    public int materialIndex = -1;

    public GameObject target;

    protected override void Initialize()
    {
        Debug.Assert(target != null, "MaterialChangeIndicators require a target with a MeshRenderer");
        _stateRenderer = target.GetComponent<MeshRenderer>();
        Debug.Assert(_stateRenderer != null,
            "MaterialChangeIndicator on " + name + " require a target with a MeshRenderer");
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        if (materialIndex == -1)
        {
            // Assigning renderer.material gives the renderer its own material instance rather than
            // the shared one.
            _stateRenderer.material = onMaterial;
        }
        else
        {
            List<Material> materials = new List<Material>();
            _stateRenderer.GetMaterials(materials);
            materials[materialIndex] = onMaterial;
            _stateRenderer.SetMaterials(materials);
        }
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        if (materialIndex == -1)
        {
            _stateRenderer.material = offMaterial;
        }
        else
        {
            List<Material> materials = new List<Material>();
            _stateRenderer.GetMaterials(materials);
            materials[materialIndex] = offMaterial;
            _stateRenderer.SetMaterials(materials);
        }
    }
}
