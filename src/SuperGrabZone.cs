/*
 * Like a stack grab zone but without an index: opens its Animator while highlighted and defers its
 * handle and tooltips to the PropBehaviour found on itself or its parents.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UIElements;

public class SuperGrabZone : MonoBehaviour, IAmMovable, IGetHighlighted, TooltipProvider
{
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
        // GetComponentInParent checks this object before its ancestors.
        return GetComponentInParent<PropBehaviour>().propHandle;
    }

    public bool isSuperAccessable()
    {
        return true;
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        return GetComponentInParent<PropBehaviour>().createTooltips(requestedTags);
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        GetComponentInParent<PropBehaviour>().updateTooltips(requestedTags);
    }
}
