/*
 * Shows or hides a double workshop's rack and indicators from upgrade 0 and the two props recorded
 * as built there. resetVisualisation applies everything at once, skipping indicator transitions,
 * and always refreshes both rack holograms. updateVisualisation reacts only when the upgrade state
 * differs from the cached _rackShown. In that case it refreshes the holograms when becoming
 * upgraded and lets the indicators transition. Hologram 0 reflects builtHere1 and hologram 1
 * reflects builtHere2.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkshopDoubleBehaviour : PropBehaviour
{

    /// <summary>
    /// These two copies are written by RefreshRack for viewing in the editor; nothing here reads
    /// them.
    /// </summary>
    public PropPrototypeId _editorOnly_builtHere1;
    public PropPrototypeId _editorOnly_builtHere2;

    public List<GameObject> workshopRack;
    public List<BaseIndicator> upgradeIndicators;
    public List<BaseIndicator> corruptedIndicators;
    /// <summary>
    /// Cached upgrade state that lets updateVisualisation skip frames where nothing changed.
    /// </summary>
    bool _rackShown;

    public WorkshopDoubleBehaviour() : base(PropPrototypeId.WorkshopDouble)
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
    /// None counts as not tier 2, so the prototype lookup is never made with None.
    /// </summary>
    static bool IsTier2(PropPrototypeId id) => id != PropPrototypeId.None && PropPrototypes.instance[id].tier == 2;

    unsafe void SetIndicators(bool upgraded, bool skip)
    {
        // Either built slot being tier 2 marks the workshop corrupted, but the corrupted
        // indicators light only while it is also upgraded.
        bool corrupted = IsTier2(propHandle.p->data.workshop.builtHere1) || IsTier2(propHandle.p->data.workshop.builtHere2);
        foreach (var indicator in upgradeIndicators)
            indicator.SetState(upgraded, skip);
        foreach (var indicator in corruptedIndicators)
            indicator.SetState(upgraded && corrupted, skip);
    }

    unsafe void RefreshRack()
    {
        _editorOnly_builtHere1 = propHandle.p->data.workshop.builtHere1;
        _editorOnly_builtHere2 = propHandle.p->data.workshop.builtHere2;

        // Triggers are collected from every rack, including inactive children, in rack order; the
        // code expects at least two.
        List<HologramPlacementModeTrigger> holograms = new List<HologramPlacementModeTrigger>();
        foreach (var rack in workshopRack)
        {
            holograms.AddRange(rack.GetComponentsInChildren<HologramPlacementModeTrigger>(true));
        }

        // Each slot is handled on its own: an empty slot hides its hologram and a filled slot
        // shows it with that prototype.
        if (propHandle.p->data.workshop.builtHere1 == PropPrototypeId.None)
        {
            holograms[0].gameObject.SetActive(false);
        }
        else
        {
            holograms[0].gameObject.SetActive(true);
            holograms[0].SetWhatToPlace(propHandle.p->data.workshop.builtHere1);
        }

        if (propHandle.p->data.workshop.builtHere2 == PropPrototypeId.None)
        {
            holograms[1].gameObject.SetActive(false);
        }
        else
        {
            holograms[1].gameObject.SetActive(true);
            holograms[1].SetWhatToPlace(propHandle.p->data.workshop.builtHere2);
        }
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        bool upgraded = propHandle.p->getUpgraded(0);
        if (upgraded == _rackShown) return;
        SetRackShown(upgraded);
        // Holograms are refreshed only when becoming upgraded, because the rack is hidden in the
        // other case.
        if (upgraded) RefreshRack();
        SetIndicators(upgraded, skip: false);
    }
}
