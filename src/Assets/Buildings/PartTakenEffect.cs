using DG.Tweening;
using UnityEngine;

// The particles of a removable part being taken, as its taker sees them while holding the click: emission ramps up to
// `particles` a second, tinted from red to green, then a burst. Played for a part that another player took; a take
// that comes back from this player's own click shows it already.
public static class PartTakenEffect
{
    // How long after this player's click the part turning up collected still counts as its own take.
    const float LocalTakeWindow = 2f;

    public static bool IsLocalTake(float lastLocalInteractTime)
    {
        return Time.unscaledTime - lastLocalInteractTime < LocalTakeWindow;
    }

    public static Tween PlayRemote(ParticleSystem system, float duration, int particles, Ease ease)
    {
        system.Play();
        return DOTween.To(progress => SetProgress(system, progress, particles), 0f, 1f, duration)
            .SetEase(ease)
            .OnComplete(() =>
            {
                system.TriggerSubEmitter(0);
                system.Stop();
                SetProgress(system, 0f, particles);
            });
    }

    // Stops an effect that may be playing and forgets its tween.
    public static void Cancel(ref Tween tween, ParticleSystem system, int particles)
    {
        tween.Kill();
        tween = null;
        system.Stop();
        SetProgress(system, 0f, particles);
    }

    // The emission and tint at a point of the take, 0 to 1.
    public static void SetProgress(ParticleSystem system, float progress, int particles)
    {
        var emission = system.emission;
        emission.rateOverTime = progress * particles;
        var main = system.main;
        Color color = Utils.HSVToRGB(progress * 120, 1, 1);
        color.a = 0.5f;
        main.startColor = color;
    }
}
