/*
 * Scales the start lifetime of this object's ParticleSystem by state, from zero at 0 up to the
 * captured base lifetime at 1.
 */
using UnityEngine;

public class ParticleLifetimeIndicator : BaseContinuousIndicator
{
    private ParticleSystem _system;
    private float _baseLifetime;

    protected override void Initialize()
    {
        _system = GetComponent<ParticleSystem>();
        // Reinitialize runs this again, and the zero check keeps the value captured the first
        // time.
        if (_baseLifetime == 0f) _baseLifetime = _system.main.startLifetime.constant;
    }

    protected override void ApplyState()
    {
        var main = _system.main;
        main.startLifetimeMultiplier = state * _baseLifetime;
    }
}
