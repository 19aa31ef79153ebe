using UnityEngine;

// A dud component just to make setting up a redirect for trigger colliders easier.
public class PipeBodySelectionRedirect : MonoBehaviour
{
    /// <summary>
    /// Pipe that a hit on this trigger collider stands for; may be null.
    /// </summary>
    public PipeBody? redirectTo;
}
