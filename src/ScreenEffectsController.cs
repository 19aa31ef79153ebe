/*
 * Holds four full-screen effect materials and writes one shared _Intensity float on each through
 * per-effect setters, clamped to 0..1. Setup asserts that every material is assigned, and
 * TurnOffAllEffects zeroes all four. Components on the same GameObject drive the values, and
 * coldOverridden lets one of them claim the cold effect.
 */
using UnityEngine;

public class ScreenEffectsController : MonoBehaviour
{
    [SerializeField] Material coldVignetteMaterial;
    [SerializeField] Material radiationMaterial;
    [SerializeField] Material wakeupTunnelMaterial;
    [SerializeField] Material eyeCloseMaterial;

    /// <summary>
    /// It is not serialized, so it starts false on load, and the fridge-zone driver skips its
    /// update while it is true.
    /// </summary>
    [System.NonSerialized]
    public bool coldOverridden;

    static readonly int IntensityId = Shader.PropertyToID("_Intensity");

    public void Setup()
    {
        SUtil.ReleaseAssert(coldVignetteMaterial != null, "");
        SUtil.ReleaseAssert(radiationMaterial != null, "");
        SUtil.ReleaseAssert(wakeupTunnelMaterial != null, "");
        SUtil.ReleaseAssert(eyeCloseMaterial != null, "");
    }

    public void doUpdate()
    {

    }

    public float ColdIntensity => coldVignetteMaterial.GetFloat(IntensityId);

    public void SetColdIntensity(float value) => SetIntensity(coldVignetteMaterial, value);
    public void SetRadiationIntensity(float value) => SetIntensity(radiationMaterial, value);
    public void SetWakeupTunnelIntensity(float value) => SetIntensity(wakeupTunnelMaterial, value);
    public void SetEyeCloseIntensity(float value) => SetIntensity(eyeCloseMaterial, value);

    static void SetIntensity(Material material, float value)
    {
        // Out-of-range input is clamped, so 1.4 is stored as 1 and -0.2 as 0.
        material.SetFloat(IntensityId, Mathf.Clamp01(value));
    }

    public void TurnOffAllEffects()
    {
        SetIntensity(coldVignetteMaterial, 0f);
        SetIntensity(radiationMaterial, 0f);
        SetIntensity(wakeupTunnelMaterial, 0f);
        SetIntensity(eyeCloseMaterial, 0f);
    }
}
