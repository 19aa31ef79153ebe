using UnityEngine;

/// <summary>
/// Fades the cold overlay in while the player stands in a fridge zone
/// (PropLogic.TryGetFridgeZoneAt) and fades it out faster when they leave.
/// </summary>
public class FridgeZoneColdEffectDriver : MonoBehaviour
{
    ScreenEffectsController screenEffectsController;
    float _intensity;

    void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    void Update()
    {
        if (PiperMain.p == null || PiperMain.p.game == null ||
            PiperMain.p.game.world == null || PiperMain.p.game.playerObject == null)
            return;

        // While the cold effect is overridden, the fade pauses and _intensity keeps its value.
        if (screenEffectsController.coldOverridden)
            return;

        Vector3 playerPos = PiperMain.p.game.playerObject.transform.position;
        bool inFridgeZone = PropLogic.TryGetFridgeZoneAt(PiperMain.p.game.world, playerPos, out PropHandle _);
        const float FADE_RATE = 0.008333334f; // per second, full 0->1 in 2 min
        // Leaving scales the rate by coldVignetteRampDownMultiplier; e.g. a multiplier of 4 takes
        // full intensity to zero in 30 s.
        _intensity += Time.deltaTime * (inFridgeZone ? FADE_RATE : -FADE_RATE * Constants.coldVignetteRampDownMultiplier);
        _intensity  = Mathf.Clamp01(_intensity);
        screenEffectsController.SetColdIntensity(_intensity);
    }
}
