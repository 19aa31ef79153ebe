/*
 * Shows or hides a workshop's rack and indicators from upgrade 0 and the prop recorded as built
 * there. resetVisualisation applies the state at once, skipping indicator transitions, and always
 * refreshes the rack. updateVisualisation acts only when the upgrade state differs from
 * _rackShown, so most frames return early. When the upgrade turns on, it refreshes the rack and
 * lets the indicators transition.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkshopBehaviour : PropBehaviour
{

    /// <summary>
    /// Copy of builtHere1 written by RefreshRack so it can be viewed in the editor; nothing here
    /// reads it.
    /// </summary>
    public PropPrototypeId _editorOnly_builtHere;

    public List<GameObject> workshopRack;
    public List<BaseIndicator> upgradeIndicators;
    public List<BaseIndicator> corruptedIndicators;
    /// <summary>
    /// Last upgrade state applied to the rack; updateVisualisation compares against it to avoid
    /// repeating work every frame.
    /// </summary>
    bool _rackShown;

    public WorkshopBehaviour() : base(PropPrototypeId.Workshop)
    {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        bool upgraded = propHandle.p->getUpgraded(0);
        SetRackShown(upgraded);
        RefreshRack();
        SetIndicators(upgraded, skip: true);
    }

    void SetRackShown(bool shown)
    {
        _rackShown = shown;
        foreach (var rack in workshopRack) rack.SetActive(shown);
    }

    /// <summary>
    /// None is treated as not tier 2, so the prototype table is never looked up with None.
    /// </summary>
    static bool IsTier2(PropPrototypeId id) => id != PropPrototypeId.None && PropPrototypes.instance[id].tier == 2;

    unsafe void SetIndicators(bool upgraded, bool skip)
    {
        // Corrupted indicators are lit only when the workshop is upgraded and either builtHere
        // slot holds a tier 2 prototype.
        bool corrupted = IsTier2(propHandle.p->data.workshop.builtHere1) || IsTier2(propHandle.p->data.workshop.builtHere2);
        foreach (var indicator in upgradeIndicators)
            indicator.SetState(upgraded, skip);
        foreach (var indicator in corruptedIndicators)
            indicator.SetState(upgraded && corrupted, skip);
    }

    unsafe void RefreshRack()
    {
        _editorOnly_builtHere = propHandle.p->data.workshop.builtHere1;

        List<HologramPlacementModeTrigger> holograms = new List<HologramPlacementModeTrigger>();
        foreach (var rack in workshopRack)
        {
            holograms.AddRange(rack.GetComponentsInChildren<HologramPlacementModeTrigger>(true));
        }

        // Uses the first hologram trigger found under the racks, including inactive ones; it is
        // hidden when nothing has been built here, and otherwise shows builtHere1.
        if (propHandle.p->data.workshop.builtHere1 == PropPrototypeId.None)
        {
            holograms[0].gameObject.SetActive(false);
            return;
        }

        holograms[0].gameObject.SetActive(true);
        holograms[0].SetWhatToPlace(propHandle.p->data.workshop.builtHere1);
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        bool upgraded = propHandle.p->getUpgraded(0);
        // Unchanged state returns early, so the rack refresh and indicator transitions happen only
        // when the upgrade state flips.
        if (upgraded == _rackShown) return;
        SetRackShown(upgraded);
        if (upgraded) RefreshRack();
        SetIndicators(upgraded, skip: false);
    }
}
