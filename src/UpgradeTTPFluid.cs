/*
 * Same upgrade-slot tooltip as UpgradeTTP but without the item-information tooltip, so no slot
 * prototype lookup is needed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class UpgradeTTPFluid : MonoBehaviour, TooltipProvider
{
    public int upgradeIndex;
    [FormerlySerializedAs("owner")]
    public GameObject target;

    private UpgradeTooltip _tooltip;

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return new List<VisualElement>();

        var prop = target.GetComponent<PropBehaviour>();
        _tooltip = UpgradeTooltip.Create(prop.propHandle, upgradeIndex);

        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return;
        var prop = target.GetComponent<PropBehaviour>();
        // Does nothing until a Normal create request has built the tooltip.
        _tooltip?.Update(prop.propHandle, upgradeIndex);
    }
}
