/*
 * Samples gradient at state and uses the result as the start color of this object's
 * ParticleSystem.
 */
using UnityEngine;

public class ParticleContinuousColorIndicator : BaseContinuousIndicator
{
    private ParticleSystem _system;
    public Gradient gradient;

    protected override void Initialize()
    {
        _system = GetComponent<ParticleSystem>();
    }

    protected override void ApplyState()
    {
        var main = _system.main;
        main.startColor = gradient.Evaluate(state);
    }
}
