using System.Collections.Generic;
using UnityEngine.UIElements;

// Anything the crosshair can show tooltips for: builds them for the requested tags, then refreshes them while looked at
public interface TooltipProvider
{
    List<VisualElement> createTooltips(TooltipRequestTags requestedTags);
    void updateTooltips(TooltipRequestTags requestedTags);
}
