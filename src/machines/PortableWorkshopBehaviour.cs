/*
 * Lays out a portable workshop's bar of placement slots and points each extra slot at a buildable
 * prototype. On reset it grows the trigger pool to the prop's slot count and lays the fixed
 * buttons slot plus every trigger along the bar toward the stored far position. It then fills the
 * triggers for the stored index; later visual updates refill them only when that index changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortableWorkshopBehaviour : PropBehaviour {

    /// <summary>
    /// Candidate prototypes; the one each slot shows comes from PortableWorkshops.buildableAt with
    /// the current index and the slot number.
    /// </summary>
    public List<PropPrototypeId> buildable = new List<PropPrototypeId>();

    public override bool IsRefundable => true;

    public Transform bar;
    public Transform buttons;
    public HologramPlacementModeTrigger slotTemplate;

    readonly List<HologramPlacementModeTrigger> _triggers = new List<HologramPlacementModeTrigger>();
    readonly List<Transform> _slots = new List<Transform>();
    int _shownIndex;
    int _shownCount;

    public PortableWorkshopBehaviour() : base(PropPrototypeId.PortableWorkshop) {}

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        Prop* prop = propHandle.tryGetPointer();
        if(prop == null) {
            return;
        }
        int total = PortableWorkshops.slotCount(prop);
        // The buttons transform is slot 0, so total slots need total-1 triggers. For example, 4
        // slots give three clones named after the template with suffixes 1 to 3, and the pool only
        // ever grows.
        while(_triggers.Count < total - 1) {
            HologramPlacementModeTrigger added = Instantiate(slotTemplate, transform);
            added.name = slotTemplate.name + " " + (_triggers.Count + 1);
            _triggers.Add(added);
        }
        _slots.Clear();
        _slots.Add(buttons);
        foreach(HologramPlacementModeTrigger extra in _triggers) {
            _slots.Add(extra.transform);
        }
        PortableWorkshops.applyLayout(bar, _slots, prop->position, Quaternion.Euler(prop->eulerRotation), prop->data.portableWorkshop.farPos, total);
        _shownCount = total;
        RefreshTriggers(prop->data.portableWorkshop.index);
    }

    public override unsafe void updateVisualisation() {
        base.updateVisualisation();
        Prop* prop = propHandle.tryGetPointer();
        if(prop == null || prop->data.portableWorkshop.index == _shownIndex) {
            return;
        }
        RefreshTriggers(prop->data.portableWorkshop.index);
    }

    void RefreshTriggers(int index) {
        _shownIndex = index;
        // Slot i uses trigger i-1; a slot whose buildable comes back as None is hidden rather than
        // emptied.
        for(int i = 1; i < _shownCount; i++) {
            HologramPlacementModeTrigger trigger = _triggers[i - 1];
            PropPrototypeId buildableId = PortableWorkshops.buildableAt(buildable, index, i);
            if(buildableId == PropPrototypeId.None) {
                trigger.gameObject.SetActive(false);
                continue;
            }
            trigger.gameObject.SetActive(true);
            trigger.SetWhatToPlace(buildableId);
        }
    }
}
