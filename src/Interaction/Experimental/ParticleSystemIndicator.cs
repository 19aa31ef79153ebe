/*
 * Plays this object's ParticleSystem when switched on. When switched off, it stops the system if
 * loopingParticles is set and clears live particles if killOnStop is set. The public setters
 * change the first burst, the emission rate or the start color, and they need Initialize to have
 * cached the system first.
 */
using UnityEngine;

public class ParticleSystemIndicator : BaseIndicator
{
    private ParticleSystem _particleSystem;
    public bool killOnStop;
    public bool loopingParticles = true;

    protected override void Initialize()
    {
        _particleSystem = GetComponent<ParticleSystem>();
    }

    protected override void SetStateOn(bool skip = false)
    {
        _particleSystem.Play();
        base.SetStateOn(skip);
    }

    protected override void SetStateOff(bool skip = false)
    {
        if (loopingParticles)
        {
            _particleSystem.Stop();
        }

        if (killOnStop)
        {
            _particleSystem.Clear();
        }

        base.SetStateOff(skip);
    }

    public void SetBurstAmount(int amount)
    {
        var particleSystemEmission = _particleSystem.emission;
        // Replaces burst slot 0 with a single burst of amount particles at time 0.
        particleSystemEmission.SetBurst(0, new ParticleSystem.Burst(0f, amount));
    }

    public void SetEmissionRate(float amount)
    {
        var particleSystemEmission = _particleSystem.emission;
        particleSystemEmission.rateOverTime = amount;
    }

    public void SetColor(Color color)
    {
        var particleSystemMain = _particleSystem.main;
        particleSystemMain.startColor = color;
    }
}
