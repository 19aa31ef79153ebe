/*
 * Forwards every IDisintegrate call to the IDisintegrate component on another GameObject set in
 * the inspector, so one object can stand in for the one that actually handles disintegration.
 * Awake checks the target once; after that each call looks the component up on the target again
 * and returns its result unchanged.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

/****
 * Used for passing a IDisintegrate through to another object that implements IDisintegrate 
 */
public class IDisintegratePassthrough : MonoBehaviour, IDisintegrate
{
    public GameObject target;

    void Awake()
    {
        Debug.Assert(target != null, $"Passthrough on {gameObject} requires target", gameObject);
        Debug.Assert(target != gameObject, $"Passthrough on {gameObject} should not target itself", gameObject);
        Debug.Assert(target.GetComponent<IDisintegrate>() != null, $"Passthrough on {gameObject} should target an IDisintegrate", gameObject);
    }

    public void Disintegrate(InteractionMode interactionMode)
    {
        target.GetComponent<IDisintegrate>().Disintegrate(interactionMode);
    }

    public bool CanBeDisintegrated(InteractionMode interactionMode)
    {
        return target.GetComponent<IDisintegrate>().CanBeDisintegrated(interactionMode);
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        return target.GetComponent<IDisintegrate>().GetCost(interactionMode);
    }

    public GameObject GetGameObject()
    {
        // Returns the GameObject reported by the target's component, not this passthrough's own
        // gameObject.
        return target.GetComponent<IDisintegrate>().GetGameObject();
    }
}
