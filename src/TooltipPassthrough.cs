/*
 * Forwards tooltip creation and update requests to the TooltipProvider found on the target
 * GameObject in Awake, so this object shows the target's tooltips. If the target or its provider
 * is missing, the component destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class TooltipPassthrough : MonoBehaviour, TooltipProvider
{
	public GameObject target;

    TooltipProvider targetReal;
	
	public void Awake()
	{
        SUtil.ReleaseAssert(target != null, "");
        targetReal = target.GetComponent<TooltipProvider>();
        Debug.Assert(targetReal != null, "TooltipPassthrough targets gameObject without a TooltipProvider", target);
        SUtil.ReleaseAssert(targetReal != null, "");
        // A provider pointing at itself would call its own methods endlessly.
        SUtil.ReleaseAssert(targetReal != this, "");
	    if(target==null || targetReal == null)
	    {
	    	Destroy(this);
	    }
	}
	
    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        return targetReal.createTooltips(requestedTags);
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        targetReal.updateTooltips(requestedTags);
    }
	
}
