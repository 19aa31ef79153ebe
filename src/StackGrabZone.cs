/*
 * Component for one grab zone of a stacked prop, holding only which slot of the stack it is.
 * Highlighting toggles the Animator's "open" flag. Handles and tooltips all come from the nearest
 * PropBehaviour found on this object or its parents, so moving or inspecting the zone acts on that
 * prop.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UIElements;

public class StackGrabZone : MonoBehaviour, IAmStackGrabZone, IAmMovable, IGetHighlighted, TooltipProvider
{
    // Which grab zone of the stack this one is
    public int index = 1;

    public void HighlightOn()
    {
        GetComponent<Animator>().SetBool("open", true);
    }

    public void HighlightOff()
    {
        GetComponent<Animator>().SetBool("open", false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public PropHandle GetHandle()
    {
        // GetComponentInParent checks this object first, then its ancestors, so the nearest
        // PropBehaviour wins.
        return GetComponentInParent<PropBehaviour>().propHandle;
    }

    public PropHandle GetStackHandle()
    {
        // Returns the same handle as GetHandle, since both read the same PropBehaviour.
        return GetComponentInParent<PropBehaviour>().propHandle;
    }

    public int GetGrabIndex()
    {
        return index;
    }

    public bool isSuperAccessable()
    {
        return true;
    }

    public bool CanBeDeletedViaMove()
    {
        // Returns false in every case, so moving from this zone never deletes the prop.
        return false;
    }

    // Tooltips come from the parent prop
    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        return GetComponentInParent<PropBehaviour>().createTooltips(requestedTags);
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        GetComponentInParent<PropBehaviour>().updateTooltips(requestedTags);
    }
}
