/*
 * Relays every IInteractable query and action from this object to the IInteractable component on a
 * target GameObject. Awake asserts that the target is set, is not this object and carries an
 * IInteractable. After that, each method fetches the component from the target again and passes
 * arguments and results straight through.
 */
using UnityEngine;

/****
 * Used for passing an IInteractable through to another object that implements IInteractable 
 */
public class IInteractablePassthrough : MonoBehaviour, IInteractable
{
    public GameObject target;

    void Awake()
    {
        Debug.Assert(target != null, $"Passthrough on {gameObject} requires target", gameObject);
        Debug.Assert(target != gameObject, $"Passthrough on {gameObject} should not target itself", gameObject);
        Debug.Assert(target.GetComponent<IInteractable>() != null, $"Passthrough on {gameObject} should target an IInteractable", gameObject);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        // The target fills all three out parameters, so the prompt text, the enabled flag and the
        // error message all come from it.
        target.GetComponent<IInteractable>().GetPrimaryVerb(out text, out actionEnabled, out errorMessage);
    }

    public void Interact(InteractionMode interactionMode)
    {
        target.GetComponent<IInteractable>().Interact(interactionMode);
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        return target.GetComponent<IInteractable>().IsHighlightable(interactionMode);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return target.GetComponent<IInteractable>().IsInteractable(interactionMode);
    }

    public GameObject GetGameObject()
    {
        // The result is whatever the target's component reports, not this relay's gameObject.
        return target.GetComponent<IInteractable>().GetGameObject();
    }
}
