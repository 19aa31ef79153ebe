/*
 * Builds the upgrade-slot tooltip for a workshop prop and appends a divider, a "Built here:"
 * header and a row of name pills for the prop types in the workshop's builtHere1 and builtHere2
 * fields. Those extra elements are added once at creation, and updateTooltips only forwards to the
 * upgrade tooltip's own Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class UpgradeWorkshopTTP : MonoBehaviour, TooltipProvider
{
    public int upgradeIndex;
    [FormerlySerializedAs("owner")]
    public GameObject target;

    private UpgradeTooltip _upgradeTooltip;

    public unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return new List<VisualElement>();

        var prop = target.GetComponent<PropBehaviour>();
        _upgradeTooltip = UpgradeTooltip.Create(prop.propHandle, upgradeIndex);

        // Extra elements go inside the upgrade tooltip element itself, so the returned list still
        // has one entry.
        var divider = new VisualElement();
        divider.AddToClassList("tooltip-rule");
        _upgradeTooltip.Add(divider);

        var header = new Label("Built here:");
        header.AddToClassList("hudtext");
        header.AddToClassList("tooltip-section-header");
        _upgradeTooltip.Add(header);

        var pillRow = new VisualElement();
        pillRow.AddToClassList("upgrade-built-here-pills");
        _upgradeTooltip.Add(pillRow);

        // Read straight from the prop's data through its pointer. builtHere1 is always shown,
        // while builtHere2 is skipped when None.
        var built1 = (*prop.propHandle.p).data.workshop.builtHere1;
        AddBuiltHerePill(pillRow, built1);

        var built2 = (*prop.propHandle.p).data.workshop.builtHere2;
        if (built2 != PropPrototypeId.None)
        {
            AddBuiltHerePill(pillRow, built2);
        }

        return new List<VisualElement> { _upgradeTooltip };
    }

    private static void AddBuiltHerePill(VisualElement container, PropPrototypeId propId)
    {
        // Pill text is the prototype's name from PropPrototypes.
        var pill = new Label(PropPrototypes.instance[propId].name);
        pill.AddToClassList("upgrade-built-here-pill");
        container.Add(pill);
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0) return;
        var prop = target.GetComponent<PropBehaviour>();
        _upgradeTooltip?.Update(prop.propHandle, upgradeIndex);
    }
}
