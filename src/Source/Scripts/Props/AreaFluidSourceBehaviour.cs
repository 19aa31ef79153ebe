/*
 * Shows a fluid source's upgrade objects and hides its upgrade adder once upgrade 0 is applied.
 * resetVisualisation sets every child adder and caches the one with upgradeIndex 0, which
 * updateVisualisation then reuses, so reset must come first. Subclasses only supply the prototype
 * id.
 */
using UnityEngine;

public unsafe class AreaFluidSourceBehaviour : PropBehaviour
{
    public AreaFluidSourceBehaviour(PropPrototypeId id) : base(id)
    {
    }

    public int editorOnly_baseCapacity;

    public GameObject[] upgradeObjects;

    private UpgradeAddPart upgradeAdder;

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        foreach (var item in upgradeObjects)
        {
            item.SetActive(propHandle.p->getUpgraded(0));
        }
        // Passing true includes inactive children, so an adder hidden on an earlier reset is found
        // again.
        UpgradeAddPart[] adders = GetComponentsInChildren<UpgradeAddPart>(true);
        foreach (UpgradeAddPart adder in adders)
        {
            adder.SetAllowVisibility(!propHandle.p->getUpgraded(adder.upgradeIndex));

            if (adder.upgradeIndex == 0)
            {
                upgradeAdder = adder;
            }
        }
    }

    public override void updateVisualisation()
    {
        base.updateVisualisation();

        upgradeAdder.SetAllowVisibility(!propHandle.p->getUpgraded(0));
        foreach (var item in upgradeObjects)
        {
            item.SetActive(propHandle.p->getUpgraded(0));
        }
    }
}
