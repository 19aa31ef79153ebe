/*
 * Gives animation events or other callers ways to play, stop or clear one particle system by array
 * index, or all of them. An index outside systems throws.
 */
using UnityEngine;

public class AnimationParticleEvent : MonoBehaviour
{
    public ParticleSystem[] systems;

    public void StartParticle(int index)
    {
        systems[index].Play();
    }

    public void StartParticles()
    {
        foreach (var ps in systems)
        {
            ps.Play();
        }
    }

    public void StopParticle(int index)
    {
        systems[index].Stop();
    }
    
    public void StopParticles()
    {
        foreach (var ps in systems)
        {
            ps.Stop();
        }
    }
    
    public void ClearParticles()
    {
        foreach (var ps in systems)
        {
            ps.Clear();
        }
    }
}
