/*
 * Supplies tooltips for one upgrade slot of the prop on target: an upgrade tooltip, plus item
 * information when the slot's prototype names an item type. The upgrade tooltip is kept so that
 * update requests refresh it in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class UpgradeTTP : MonoBehaviour, TooltipProvider
{
    public int upgradeIndex;
    [FormerlySerializedAs("owner")]
    public GameObject target;

    private UpgradeTooltip _tooltip;

    public unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Only requests that include Normal produce tooltips; other tag sets get an empty list.
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return new List<VisualElement>();

        var prop = target.GetComponent<PropBehaviour>();
        _tooltip = UpgradeTooltip.Create(prop.propHandle, upgradeIndex);

        // Reads the prototype id through the prop's raw pointer, hence unsafe. upgradeIndex must
        // be a valid slot index for that prototype.
        var itemType = PropPrototypes.instance[prop.propHandle.p->prototypeId].upgradeSlots[upgradeIndex].itemType;
        if (itemType == InventoryItemPrototypeId.None)
        {
            return new List<VisualElement> { _tooltip };
        }
        else
        {
            // The item tooltip is not stored, so updateTooltips refreshes only the upgrade
            // tooltip.
            var extraTooltip = ItemInfoTooltip.Create(itemType);
            return new List<VisualElement> { _tooltip, extraTooltip };
        }
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return;
        var prop = target.GetComponent<PropBehaviour>();
        _tooltip?.Update(prop.propHandle, upgradeIndex);
    }
}
