/*
 * Socket station crafting machine whose visuals follow its installed upgrades. resetVisualisation
 * makes every upgrade add-part, inactive ones included, visible only while its upgrade is missing
 * and remembers the one for upgrade 0, which updateVisualisation then keeps in step; the upgrade
 * objects show whenever upgrade 0 is installed.
 */
using UnityEngine;

public class SocketStationBehavior : SlotCrafterBehavior, IAmMovable
{
    public GameObject[] upgradeObjects;

    private UpgradeAddPart fluidBoostAdder;

    public override bool IsRefundable => true;

    public SocketStationBehavior() : base(PropPrototypeId.SocketStation)
    {
    }

    public new PropHandle GetHandle()
    {
        return propHandle;
    }

    public new GameObject GetGameObject()
    {
        return gameObject;
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        // Relies on resetVisualisation having run first to find this add-part.
        fluidBoostAdder.SetAllowVisibility(!propHandle.p->getUpgraded(0));

        foreach (var upgradeGO in upgradeObjects)
        {
            upgradeGO.SetActive(propHandle.p->getUpgraded(0));
        }
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        
        // find the AddPart objects
        var upgradeAdders = GetComponentsInChildren<UpgradeAddPart>(true);

        foreach (var adder in upgradeAdders)
        {
            adder.SetAllowVisibility(!propHandle.p->getUpgraded(adder.upgradeIndex));
            if (adder.upgradeIndex == 0)
                fluidBoostAdder = adder;
        }
        
        foreach (var upgradeGO in upgradeObjects)
        {
            upgradeGO.SetActive(propHandle.p->getUpgraded(0));
        }
    }
}
