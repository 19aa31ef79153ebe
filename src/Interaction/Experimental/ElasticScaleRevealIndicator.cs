/*
 * Reveals a list of targets by growing each one from a near-zero scale back to the scale captured
 * at Initialize, with a random start offset per target and an elastic ease. Switching off snaps
 * every target to the hidden scale, and switching on with skip snaps each target to its captured
 * scale. A running sequence is killed before any new state is applied, and Deinitialize restores
 * the captured scales.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ElasticScaleRevealIndicator : BaseIndicator
{
    private static readonly Vector3 HiddenScale = Vector3.one * 0.0001f;

    public List<GameObject> targets = new List<GameObject>();
    public float duration = 1.5f;
    public float maxStagger = 0.3f;
    public float elasticAmplitude = 1.2f;
    public float elasticPeriod = 0.35f;

    private Vector3[] _startScales;
    private Sequence _sequence;

    protected override void Initialize()
    {
        _startScales = new Vector3[targets.Count];
        for (int i = 0; i < targets.Count; i++)
            _startScales[i] = targets[i].transform.localScale;
    }

    protected override void Deinitialize()
    {
        _sequence?.Kill();
        _sequence = null;
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i] != null) targets[i].transform.localScale = _startScales[i];
        }
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        _sequence?.Kill();

        if (skip)
        {
            for (int i = 0; i < targets.Count; i++)
                targets[i].transform.localScale = _startScales[i];
            return;
        }

        BuildRevealSequence();
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        _sequence?.Kill();
        for (int i = 0; i < targets.Count; i++)
            targets[i].transform.localScale = HiddenScale;
    }

    private void BuildRevealSequence()
    {
        // Each tween is shortened by the largest possible stagger, so the latest start plus this
        // length equals duration: 1.5 - 0.3 gives 1.2 s, and the length never drops below 0.1 s.
        float txDuration = Mathf.Max(duration - maxStagger, 0.1f);
        // SetLink ties the sequence's lifetime to this GameObject.
        _sequence = DOTween.Sequence().SetLink(gameObject);
        for (int i = 0; i < targets.Count; i++)
        {
            Transform t = targets[i].transform;
            t.localScale = HiddenScale;
            // Each target starts at a random offset between 0 and maxStagger inside the sequence.
            _sequence.Insert(Random.Range(0f, maxStagger),
                t.DOScale(_startScales[i], txDuration)
                    .SetEase(Ease.OutElastic, elasticAmplitude, elasticPeriod));
        }
    }

    /// <summary>
    /// Context-menu helper that hides the targets instantly and then plays the reveal again.
    /// </summary>
    [ContextMenu("Replay Reveal")]
    private void ReplayReveal()
    {
        SetState(false, true);
        SetState(true, false);
    }
}
