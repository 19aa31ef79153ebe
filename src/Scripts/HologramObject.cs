/*
 * Swaps the materials of every MeshRenderer below this object between a correct and a wrong
 * material, and turns the whole object on or off; HologramExclude only carries an upgradeIndex.
 */
using System.Collections.Generic;
using UnityEngine;

public class HologramExclude : MonoBehaviour
{
    public int upgradeIndex;
}

public class HologramObject : MonoBehaviour
{
    /// <summary>
    /// Starts true, so a first SetState(true) changes nothing and only a false triggers a material
    /// swap.
    /// </summary>
    bool state = true;
    public Material correctMaterial;
    public Material wrongMaterial;

    MeshRenderer[] myRenderers;

    public void HologramVisibility(bool v)
    {
        gameObject.SetActive(v);
    }

    public void SetState(bool newState)
    {
        if (state != newState)
        {
            state = newState;
            UpdateMaterials(state);
        }
    }

    private void UpdateMaterials(bool greenState)
    {
        // The renderers are looked up again on each swap, so children added since the last swap
        // are included.
        myRenderers = GetComponentsInChildren<MeshRenderer>();

        foreach (var renderer in myRenderers)
        {
            List<Material> materials = new List<Material>();
            renderer.GetMaterials(materials);
            
            // Replace all materials with the green or red one
            for (int i = 0; i < materials.Count; i++)
            {
                if (greenState)
                    materials[i] = correctMaterial;
                else
                    materials[i] = wrongMaterial;
            }
            renderer.SetMaterials(materials);
        }
    }
}
