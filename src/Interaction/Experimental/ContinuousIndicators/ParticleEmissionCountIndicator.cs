/*
 * Maps state to the emission rate of this object's ParticleSystem between minEmission and
 * maxEmission, and stops and clears the system when state is 0.
 */
using UnityEngine;

public class ParticleEmissionCountIndicator : BaseContinuousIndicator
{
    public float minEmission = 1;
    public float maxEmission = 4;

    private ParticleSystem _system;
    private float _variableEmission;

    protected override void Initialize()
    {
        _system = GetComponent<ParticleSystem>();
        _variableEmission = maxEmission - minEmission;
        Debug.Assert(_variableEmission > 0,
            "ParticleEmissionCountIndicator: maximum emission needs to be higher than minimum emission on " +
            gameObject.name);
    }

    protected override void ApplyState()
    {
        var emission = _system.emission;
        if (state > 0)
        {
            // With min 1 and max 4, a state of 0.5 gives 0.5 * 3 + 1 = 2.5 per second; Play is
            // called only if the system is not already playing.
            emission.rateOverTime = state * _variableEmission + minEmission;
            if (!_system.isPlaying) _system.Play();
        }
        else
        {
            _system.Stop();
            _system.Clear();
        }
    }
}
