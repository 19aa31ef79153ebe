/*
 * Scales controlledTransform to onScale times the scale captured at Initialize when on, and back
 * to that captured scale when off. The state is passed to the children only after the scale tween
 * finishes. A skipped change sets the scale and the child state at once. Each change kills the
 * previous sequence first, so reversing mid-animation starts from the current scale, and
 * Deinitialize restores the captured scale.
 */
using DG.Tweening;
using UnityEngine;

public class ScaleTweenIndicator : BaseSequenceIndicator
{
    public Transform controlledTransform;
    public float onScale;
    public float scaleTime;
    public Ease ease;

    private Vector3 _startLocalScale;

    protected override void Initialize()
    {
        _startLocalScale = controlledTransform.localScale;
    }

    protected override void Deinitialize()
    {
        sequence?.Kill();
        sequence = null;
        if (controlledTransform != null) controlledTransform.localScale = _startLocalScale;
    }

    protected override void SetStateOn(bool skip = false)
    {
        sequence?.Kill();

        if (skip)
        {
            controlledTransform.localScale = _startLocalScale * onScale;
            SetChildrenState(true, true);
        }
        else
        {
            // Linking to the controlled object kills the sequence if that object is destroyed.
            sequence = DOTween.Sequence().SetLink(controlledTransform.gameObject);
            sequence.Append(
                    controlledTransform.DOScale(_startLocalScale * onScale, scaleTime).SetEase(ease))
                .AppendCallback(() => { SetChildrenState(true, false); }).Play();
        }
    }

    protected override void SetStateOff(bool skip = false)
    {
        sequence?.Kill();

        if (skip)
        {
            controlledTransform.localScale = _startLocalScale;
            SetChildrenState(false, true);
        }
        else
        {
            sequence = DOTween.Sequence().SetLink(controlledTransform.gameObject);
            sequence.Append(
                    controlledTransform.DOScale(_startLocalScale, scaleTime).SetEase(ease))
                .AppendCallback(() => { SetChildrenState(false, false); }).Play();
        }
    }
}
