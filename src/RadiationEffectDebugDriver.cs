/*
 * Each frame copies the Inspector slider value (0 to 1) into the radiation effect intensity of the
 * sibling ScreenEffectsController.
 */
using UnityEngine;

public class RadiationEffectDebugDriver : MonoBehaviour
{
    [Range(0f, 1f)]
    public float debugRadiation;

    ScreenEffectsController screenEffectsController;

    void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    void Update()
    {
        screenEffectsController.SetRadiationIntensity(debugRadiation);
    }
}
