/*
 * Scales the start size of this object's ParticleSystem by state against a base size that is read
 * only once.
 */
using UnityEngine;

public class ParticleStartSizeIndicator : BaseContinuousIndicator
{
    private ParticleSystem _system;
    private float _baseStartSize;

    protected override void Initialize()
    {
        // Returning early once the system is cached stops the base size from being re-read after
        // ApplyState has already changed it.
        if (_system != null) return;
        _system = GetComponent<ParticleSystem>();
        _baseStartSize = _system.main.startSizeMultiplier;
    }

    protected override void ApplyState()
    {
        var main = _system.main;
        main.startSizeMultiplier = state * _baseStartSize;
    }
}
