/*
 * Destroys its GameObject on the first frame in which no particle system on it or its children is
 * playing.
 */
using UnityEngine;

[DefaultExecutionOrder(Utils.ExecutionOrder.lateDestruction)]
public class OneTimeParticle : MonoBehaviour
{
    ParticleSystem[] systems;
    void Awake() { systems = GetComponentsInChildren<ParticleSystem>(); }
    void Update()
    {
        foreach (var system in systems)
        {
            if (system.isPlaying)
                return;
        }
        Destroy(gameObject);
    }
}
