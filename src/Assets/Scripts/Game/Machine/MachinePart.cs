using UnityEngine;

// A piece of a prop's view (a slot, an upgrade part, a removable piece...) below its PropBehaviour, which finds it
// (PropBehaviour.parts), sets owner to its own object and passes on its reset, update and pooling.
public class MachinePart : MonoBehaviour
{
    [System.NonSerialized] public GameObject owner;

    public virtual void resetVisualization() { }

    public virtual void updateVisualization() { }

    public virtual void PrepareForPool() { }
}
