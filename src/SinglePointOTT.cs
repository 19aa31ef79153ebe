/*
 * Tweens this object from the base class's start pose toward copyFrom's position and rotation,
 * then keeps looping between them until killed. Position and rotation are two independent DOTween
 * tweens that share duration, ease and loop type, and only the position tween carries the
 * completion callback.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class SinglePointOTT : ObjectTransformTweener
{
    public Transform copyFrom;
    public float duration = 20f;
    public Ease ease = Ease.InOutQuad;
    public LoopType loopType = LoopType.Yoyo;

    private Tween posTween;
    private Tween rotTween;

    public override void StartTween(Action onComplete)
    {
        base.StartTween(onComplete);

        // Kill earlier tweens first so repeated StartTween calls don't stack competing tweens on
        // one transform.
        if (posTween != null) posTween.Kill();
        if (rotTween != null) rotTween.Kill();

        // Snap to the start pose so each restart begins from the same place, not wherever the last
        // loop stopped.
        transform.position = startPos;
        transform.eulerAngles = startEuler;

        var t = transform;

        // The target is read once here, so later moves of copyFrom are not followed. SetLink ties
        // the tween's life to this GameObject, and -1 loops makes it endless.
        posTween = t.DOMove(copyFrom.transform.position, duration)
            .SetLink(gameObject)
            .SetLoops(-1, loopType)
            .SetEase(ease)
            .Play();

        if (onComplete != null)
        {
            // Endless loops never complete, so the callback hangs off the first step, the first
            // leg to the target. This per-call flag stops it from firing on every later leg.
            bool firedOnce = false;

            posTween.OnStepComplete(() =>
            {
                if (firedOnce) return;
                firedOnce = true;

                onComplete();
            });
        }

        rotTween = t.DORotate(copyFrom.transform.eulerAngles, duration)
            .SetLink(gameObject)
            .SetLoops(-1, loopType)
            .SetEase(ease)
            .Play();
    }

    public override void KillTween()
    {
        base.KillTween();

        if (posTween != null) posTween.Kill();
        if (rotTween != null) rotTween.Kill();
    }

    public override void Initialize()
    {
        base.Initialize();
    }
}
