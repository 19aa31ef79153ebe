/*
 * Drives one paused DOTween tween that moves the protected progress field from 0 to 1 over
 * duration, so subclasses can read progress each frame. Initialize and Reinitialize build the
 * tween and Deinitialize kills it. The on and off states play the tween forward or backward, or
 * jump straight to an end when skip is set.
 */
using DG.Tweening;
using UnityEngine;

public class BaseTweenIndicator : BaseIndicator
{
    public float duration = 2;
    public Ease ease = Ease.Linear;

    protected Tween tween;
    protected float progress;
    public float firstTimeDelay;

    protected override void Initialize()
    {
        SetupTween();
    }

    protected override void Reinitialize()
    {
        SetupTween();
    }

    protected override void Deinitialize()
    {
        tween?.Kill();
        tween = null;
    }

    protected virtual void SetupTween()
    {
        tween = DOTween.To(x => progress = x, 0, 1, duration);
        tween.SetDelay(firstTimeDelay);
        tween.SetEase(ease);
        // Auto-kill is off so the tween still exists after reaching either end and can be replayed
        // in both directions.
        tween.SetAutoKill(false);
        tween.Pause();
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        if (skip)
        {
            tween.Goto(tween.Duration());
        }
        else
        {
            tween.PlayForward();
        }
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        if (skip)
        {
            tween.Goto(0);
        }
        else
        {
            tween.PlayBackwards();
        }
    }
}
