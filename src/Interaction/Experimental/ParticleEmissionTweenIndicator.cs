/*
 * Fades the emission rate of every ParticleSystem under this object, inactive ones included, by
 * scaling each system's captured rate by the inherited tween progress on every tween update.
 * Turning on without skip waits a random delay of up to maxRandomDelay, then starts the systems
 * and plays the tween forward. Turning off plays the tween backward, and only a skipped off stops
 * and clears the systems at once. Deinitialize cancels any pending delay, kills the tween and
 * restores the captured rates.
 */
using DG.Tweening;
using UnityEngine;

public class ParticleEmissionTweenIndicator : BaseTweenIndicator
{
    public float maxRandomDelay = 0.3f;
    
    private ParticleSystem[] _systems;
    private float[] _startRates;
    private Tween _delayCall;
    
    /// <summary>
    /// Replaces the inherited defaults of a linear 2 second tween with an elastic 1.2 second one.
    /// </summary>
    public ParticleEmissionTweenIndicator()
    {
        ease = Ease.OutElastic;
        duration = 1.2f;
    }

    protected override void Initialize()
    {
        _systems = GetComponentsInChildren<ParticleSystem>(true);
        _startRates = new float[_systems.Length];
        for (int i = 0; i < _systems.Length; i++)
        {
            _startRates[i] = _systems[i].emission.rateOverTimeMultiplier;
        }

        base.Initialize();
    }

    protected override void Deinitialize()
    {
        _delayCall?.Kill();
        _delayCall = null;
        base.Deinitialize();
        for (int i = 0; i < _systems.Length; i++)
        {
            if (_systems[i] != null) SetRate(_systems[i], _startRates[i]);
        }
    }

    protected override void SetupTween()
    {
        base.SetupTween();
        // Rates are pushed to the systems on each tween update, so they follow progress in both
        // directions.
        tween.OnUpdate(ApplyProgress);
    }

    protected override void SetStateOn(bool skip = false)
    {
        // Killing a pending delayed start keeps a quick off-then-on from starting the systems
        // twice.
        _delayCall?.Kill();

        if (skip || maxRandomDelay <= 0)
        {
            PlaySystems();
            base.SetStateOn(skip);
            // After a skip the tween already sits at its end, so the rates are applied at once
            // instead of waiting for an update.
            ApplyProgress();
            return;
        }

        // The third argument makes the delay ignore time scale, and SetLink ties the call to this
        // GameObject.
        _delayCall = DOVirtual.DelayedCall(Random.Range(0f, maxRandomDelay), PlayDelayed, true)
            .SetLink(gameObject);
    }

    protected override void SetStateOff(bool skip = false)
    {
        _delayCall?.Kill();
        base.SetStateOff(skip);
        if (!skip) return;

        ApplyProgress();
        foreach (var system in _systems)
        {
            system.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    private void PlayDelayed()
    {
        PlaySystems();
        base.SetStateOn(false);
    }

    private void PlaySystems()
    {
        foreach (var system in _systems)
        {
            system.Play(false);
        }
    }

    private void ApplyProgress()
    {
        // Progress is clamped at 0 so a rate is never negative; a start rate of 10 at progress 0.4
        // gives 4.
        float p = Mathf.Max(0f, progress);
        for (int i = 0; i < _systems.Length; i++)
        {
            SetRate(_systems[i], _startRates[i] * p);
        }
    }

    private static void SetRate(ParticleSystem system, float rate)
    {
        var emission = system.emission;
        emission.rateOverTimeMultiplier = rate;
    }
}
