/*
 * Each frame copies the Inspector slider value (0 to 1) into the eye close intensity of the
 * sibling ScreenEffectsController.
 */
using UnityEngine;

public class EyeCloseDebugDriver : MonoBehaviour
{
    [Range(0f, 1f)]
    public float debugEyeClose;

    ScreenEffectsController screenEffectsController;

    void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    void Update()
    {
        screenEffectsController.SetEyeCloseIntensity(debugEyeClose);
    }
}
