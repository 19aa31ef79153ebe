/*
 * Drives a stackable crate's visuals from the simulation's stack size: each refresh turns on one
 * stack visual per stacked crate. IAmMovable is implemented explicitly, so the handle, game object
 * and stackability are reachable only through that interface.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class StackableCrateBehaviour : PropBehaviour, IAmMovable
{
    public StackableCrateBehaviour() : base(PropPrototypeId.StackableCrate) { }

    PropHandle IAmMovable.GetHandle()
    {
        return propHandle;
    }

    GameObject IAmMovable.GetGameObject()
    {
        return gameObject;
    }

    bool IAmMovable.isStackable => true;
    public GameObject[] stackVisuals;

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        updateVisualisation();
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        
        // Prefabs without stack visuals skip the loop entirely.
        if (stackVisuals == null) return;

        var prop = propHandle.tryGetPointer();
        // If the handle no longer resolves, the size falls back to 1, so the first visual stays
        // shown. With stackSize 3 and five visuals, indices 0–2 are active and 3–4 are hidden.
        byte stackSize = prop != null ? prop->data.stackable.stackSize : (byte)1;

        for (int i = 0; i < stackVisuals.Length; i++)
        {
            if (stackVisuals[i] != null)
            {
                stackVisuals[i].SetActive(i < stackSize);
            }
        }
    }

    public int _editorOnlyStartingStackSize = 1;
}
