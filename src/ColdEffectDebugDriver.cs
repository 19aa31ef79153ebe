/*
 * Each frame copies the Inspector slider value (0 to 1) into the cold vignette intensity of the
 * sibling ScreenEffectsController.
 */
using UnityEngine;

public class ColdEffectDebugDriver : MonoBehaviour
{
    [Range(0f, 1f)]
    public float debugColdness;

    ScreenEffectsController screenEffectsController;

    void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    void Update()
    {
        screenEffectsController.SetColdIntensity(debugColdness);
    }
}
