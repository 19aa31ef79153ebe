/*
 * Shows the workshop recipe tooltip for one crafted prop type; the fields default to Refinery and
 * Base.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class WorkshopRecipeTTP : MonoBehaviour, TooltipProvider
{
    public PropPrototypeId craftedId = PropPrototypeId.Refinery;
    public ResearchId enablingResearch = ResearchId.Base;
    private WorkshopTooltip _tooltip;

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return new List<VisualElement>();

        // Created with no research, so enablingResearch reaches the tooltip only through Update in
        // updateTooltips.
        _tooltip = WorkshopTooltip.Create(craftedId, null);
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return;
        _tooltip?.Update(craftedId, enablingResearch);
    }
}
