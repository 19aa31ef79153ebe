/*
 * Each frame copies the Inspector slider value (0 to 1) into the wake up tunnel intensity of the
 * sibling ScreenEffectsController.
 */
using UnityEngine;

public class WakeupTunnelDebugDriver : MonoBehaviour
{
    [Range(0f, 1f)]
    public float debugTunnel;

    ScreenEffectsController screenEffectsController;

    void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    void Update()
    {
        screenEffectsController.SetWakeupTunnelIntensity(debugTunnel);
    }
}
