/*
 * Shows the step state by putting materials[state] on the Renderer of the target particle system's
 * GameObject.
 */
using UnityEngine;

public class ParticleMaterialChangeStepIndicator : BaseStep {
    public Material[] materials;
    public ParticleSystem target;
    
    public void Awake() {
        Debug.Assert(materials.Length >= 2, $"MaterialChangeStepIndicator on {gameObject.name} needs at least 2 materials");
        Debug.Assert(target != null, $"MaterialChangeStepIndicator on {gameObject.name} needs a target");
        // maxState follows the material count, so four materials allow states 0 to 3.
        maxState = materials.Length - 1;
    }

    protected override void UpdateSetStates() {
        target.GetComponent<Renderer>().material = materials[this.state];
    }
}
