/*
 * Tints a hologram by putting the error or good material on every mesh renderer under it, inactive
 * ones included, collected once in Awake.
 */
using UnityEngine;

public class PlatformHologram : MonoBehaviour
{
    public GameObject landing;
    public GameObject strip;

    public Material goodMaterial;
    public Material errorMaterial;
    
    private MeshRenderer[] renderers;
    public void Awake()
    {
        renderers = GetComponentsInChildren<MeshRenderer>(true);
    }

    public void setError(bool error)
    {
        foreach (var rend in renderers)
        {
            rend.material = error ? errorMaterial : goodMaterial;
        }
    }
}
