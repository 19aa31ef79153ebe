/*
 * Drives indicator transitions with DOTween sequences instead of child propagation: each on or off
 * change kills the current sequence, builds a new one through an overridable builder and plays it.
 */
using UnityEngine;
using DG.Tweening;

public class BaseSequenceIndicator : BaseIndicator
{

    protected Sequence sequence;

    protected override void Deinitialize()
    {
        sequence?.Kill();
        sequence = null;
    }

    protected override void SetStateOn(bool skip = false)
    {
        // Killing first stops an earlier transition's sequence from running alongside the new one.
        sequence?.Kill();
        BuildToSequence();
        sequence.PlayForward();
    }

    protected override void SetStateOff(bool skip = false)
    {
        sequence?.Kill();
        BuildFromSequence();
        sequence.PlayForward();
    }

    protected virtual void BuildToSequence()
    {
        sequence = DOTween.Sequence();
        sequence.AppendCallback(() => Debug.Log("Sequence Indicator on "+gameObject.name+" playing its ToSequence"));
    }

    protected virtual void BuildFromSequence()
    {
        sequence = DOTween.Sequence();
        sequence.AppendCallback(() => Debug.Log("Sequence Indicator on "+gameObject.name+" playing its FromSequence"));
    }
}
