/*
 * Plays DOTween fades of the eye close and wake up tunnel effects for teleports and respawns, plus
 * an end sequence that raises cold and then eye close, all written through the sibling
 * ScreenEffectsController. Each Play method returns false and does nothing if its own sequence is
 * already running; otherwise it reports progress through the caller's callbacks. Respawns hold at
 * full intensity until Update sees Space or a left click with the network ready, and then they
 * fade back down.
 */
using UnityEngine;
using DG.Tweening;
using System;

/// <summary>
/// Drives tweened screen effects (eye close, wake up tunnel) during teleportation and respawn,
/// all going through a single ScreenEffectsController so no effect state is double-driven.
/// Attach to the same GameObject as the ScreenEffectsController.
/// </summary>
public class TeleportEffectsDirector : MonoBehaviour
{
    [Header("Eye Close")]
    public float eyeCloseUpDuration   = 0.6f;
    public Ease eyeCloseUpEase        = Ease.InQuad;
    public float eyeCloseDownDuration = 0.6f;
    public Ease eyeCloseDownEase      = Ease.OutQuad;

    [Header("Wake Up Tunnel")]
    public float wakeupTunnelUpDuration   = 0.8f;
    public Ease wakeupTunnelUpEase        = Ease.InQuad;
    public float wakeupTunnelDownDuration = 1.2f;
    public Ease wakeupTunnelDownEase      = Ease.OutQuad;

    [Header("End Sequence")]
    public float endColdDuration = 2.0f;
    public Ease endColdEase = Ease.InQuad;
    public float endEyeCloseOverlap = 1.8f;
    public float endEyeCloseDuration = 1.0f;
    public Ease endEyeCloseEase = Ease.InQuad;

    ScreenEffectsController screenEffectsController;

    /// <summary>
    /// Each sequence kind has its own flag, so a teleport and a respawn do not block each other; a
    /// flag only blocks a second call of the same kind.
    /// </summary>
    bool teleportSequencePlaying;
    bool respawnSequencePlaying;
    bool endSequencePlaying;
    /// <summary>
    /// This is set only while a respawn sits fully closed, and onRespawnConfirmed holds the
    /// one-shot continuation that fades it back down.
    /// </summary>
    bool waitingForRespawnConfirm;
    Action onRespawnConfirmed;

    void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    void OnDestroy()
    {
        // Restore effect state so it doesn't leak into the next screen.
        screenEffectsController.TurnOffAllEffects();
    }

    void Update()
    {

        // While the end sequence runs, confirm input is ignored, so a pending respawn stays
        // closed.
        if (!waitingForRespawnConfirm || endSequencePlaying)
            return;

        // No input is read until the network is ready, and the wait carries over to later frames.
        if (!PiperMain.p.game.isNetworkReady())
            return;

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
        {
            waitingForRespawnConfirm = false;
            // The continuation is cleared before it runs, so a click fires it once and anything it
            // stores into onRespawnConfirmed survives.
            var callback = onRespawnConfirmed;
            onRespawnConfirmed = null;
            callback?.Invoke();
        }
    }

    public bool PlayTeleportSequence(Action onFullyClosed, Action onComplete = null)
    {
        if (teleportSequencePlaying)
            return false;

        teleportSequencePlaying = true;

        // With the default durations the close takes 0.8 s (the longer of 0.6 and 0.8) and the
        // open takes 1.2 s, so onFullyClosed fires at 0.8 s and onComplete at 2.0 s.
        JoinedTweenUp(eyeCloseUpDuration, eyeCloseUpEase,
              wakeupTunnelUpDuration, wakeupTunnelUpEase, () =>
        {
            onFullyClosed?.Invoke();
            JoinedTweenDown(eyeCloseDownDuration, eyeCloseDownEase,
            wakeupTunnelDownDuration, wakeupTunnelDownEase, () =>
            {
                teleportSequencePlaying = false;
                onComplete?.Invoke();
            });
        });

        return true;
    }

    public bool PlayRespawnSequence(Action onFullyOpen, Action onInputReturned, Action onComplete = null)
    {
        if (respawnSequencePlaying)
            return false;

        respawnSequencePlaying = true;

        JoinedTweenUp(eyeCloseUpDuration, eyeCloseUpEase,
            wakeupTunnelUpDuration, wakeupTunnelUpEase, () =>
        {
            onFullyOpen?.Invoke();
            WaitForRespawnConfirmThenTweenDown(onInputReturned, onComplete);
        });

        return true;
    }

    /// <summary>
    /// Like PlayRespawnSequence, but skips the close tween and sets the screen
    /// straight to fully closed (eye close and wake up tunnel at 1).
    /// </summary>
    public bool PlayRespawnSequenceFromOpen(Action onFullyOpen, Action onInputReturned, Action onComplete = null)
    {
        if (respawnSequencePlaying)
            return false;

        respawnSequencePlaying = true;

        screenEffectsController.SetEyeCloseIntensity(1f);
        screenEffectsController.SetWakeupTunnelIntensity(1f);

        // A zero-delay DOTween call runs the callbacks from DOTween's update rather than inside
        // this method, so the caller gets the return value first.
        DOVirtual.DelayedCall(0f, () =>
        {
            onFullyOpen?.Invoke();
            WaitForRespawnConfirmThenTweenDown(onInputReturned, onComplete);
        }).SetLink(gameObject);

        return true;
    }

    public bool PlayEndSequence(Action onComplete)
    {
        if (endSequencePlaying)
            return false;

        endSequencePlaying = true;

        // Keep the fridge-zone driver from fighting the cold tween below.
        screenEffectsController.coldOverridden = true;

        var sequence = DOTween.Sequence();

        // Cold rises from its current value, not from 0, so entering with cold at 0.5 covers only
        // the remaining half over endColdDuration.
        sequence.Append(DOTween.To(
            x => screenEffectsController.SetColdIntensity(x),
            screenEffectsController.ColdIntensity, 1f, endColdDuration)
            .SetEase(endColdEase));

        // Eye close starts endEyeCloseOverlap seconds before the cold tween ends. With the
        // defaults that is 2.0 − 1.8 = 0.2 s, and it finishes at 1.2 s; the Max keeps a larger
        // overlap from producing a negative start.
        sequence.Insert(Mathf.Max(0f, endColdDuration - endEyeCloseOverlap),
            DOTween.To(
                x => screenEffectsController.SetEyeCloseIntensity(x),
                0f, 1f, endEyeCloseDuration)
                .SetEase(endEyeCloseEase));

        sequence.SetLink(gameObject);
        sequence.OnComplete(() => onComplete?.Invoke());

        return true;
    }

    /// <summary>
    /// Tweens the eye close effect to fully closed, without the cold tween.
    /// Fire-and-forget: nothing consumes the tween result.
    /// </summary>
    public bool PlayEndHold()
    {
        if (endSequencePlaying)
            return false;

        // This shares the end flag, so while it is set neither end method starts and respawn
        // confirmation is ignored.
        endSequencePlaying = true;

        DOTween.To(
            x => screenEffectsController.SetEyeCloseIntensity(x),
            0f, 1f, endEyeCloseDuration)
            .SetEase(endEyeCloseEase)
            .SetLink(gameObject);

        return true;
    }

    // ------------------------------------------------------------------ HELPERS

    void WaitForRespawnConfirmThenTweenDown(Action onInputReturned, Action onComplete)
    {
        waitingForRespawnConfirm = true;
        onRespawnConfirmed = () =>
        {
            onInputReturned?.Invoke();
            JoinedTweenDown(eyeCloseDownDuration, eyeCloseDownEase,
                wakeupTunnelDownDuration, wakeupTunnelDownEase, () =>
            {
                respawnSequencePlaying = false;
                onComplete?.Invoke();
            });
        };
    }

    /// <summary>
    /// Append followed by Join starts both tweens together from 0 whatever the current intensities
    /// are, and onComplete fires when the longer one ends.
    /// </summary>
    void JoinedTweenUp(float eyeCloseDuration, Ease eyeCloseEase,
        float wakeupDuration, Ease wakeupEase,
        Action onComplete)
    {
        var sequence = DOTween.Sequence();

        sequence.Append(DOTween.To(
            x => screenEffectsController.SetEyeCloseIntensity(x),
            0f, 1f, eyeCloseDuration).SetEase(eyeCloseEase));

        sequence.Join(DOTween.To(
            x => screenEffectsController.SetWakeupTunnelIntensity(x),
            0f, 1f, wakeupDuration).SetEase(wakeupEase));

        sequence.SetLink(gameObject);
        sequence.OnComplete(() => onComplete?.Invoke());
    }

    /// <summary>
    /// This mirrors JoinedTweenUp: both tweens run from 1 to 0, so any lower current value snaps up
    /// to 1 first.
    /// </summary>
    void JoinedTweenDown(float eyeCloseDuration, Ease eyeCloseEase,
        float wakeupDuration, Ease wakeupEase,
        Action onComplete)
    {
        var sequence = DOTween.Sequence();

        sequence.Append(DOTween.To(
            x => screenEffectsController.SetEyeCloseIntensity(x),
            1f, 0f, eyeCloseDuration).SetEase(eyeCloseEase));

        sequence.Join(DOTween.To(
            x => screenEffectsController.SetWakeupTunnelIntensity(x),
            1f, 0f, wakeupDuration).SetEase(wakeupEase));

        // Linking to this GameObject kills the sequence if the object is destroyed, so onComplete
        // does not run after destruction.
        sequence.SetLink(gameObject);
        sequence.OnComplete(() => onComplete?.Invoke());
    }
}
