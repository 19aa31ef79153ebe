/*
 * Drives the bio vat's upgrade visuals and animator flags. resetVisualisation sets every child
 * adder, caches the upgrade-0 adder and toggles upgradeObjects. updateVisualisation repeats that
 * work with the cached adder, so it depends on a reset having run. The vat counts as connected
 * when its first node is satisfied, and as satisfied when any connection point on that node is
 * consuming sludge.
 */
using UnityEngine;

public unsafe class BioVatBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public GameObject[] upgradeObjects;
    private UpgradeAddPart fluidBoostAdder;

    public override bool IsRefundable => true;

    public BioVatBehaviour() : base(PropPrototypeId.BioVat)
    {
    }

    public override void updateVisualisation()
    {
        base.updateVisualisation();
        fluidBoostAdder.SetAllowVisibility(!propHandle.p->getUpgraded(0));
        foreach (var item in upgradeObjects)
        {
            item.SetActive(propHandle.p->getUpgraded(0));
        }
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        UpgradeAddPart[] adders = GetComponentsInChildren<UpgradeAddPart>(true);
        foreach (UpgradeAddPart adder in adders)
        {
            adder.SetAllowVisibility(!(propHandle.p->getUpgraded(adder.upgradeIndex)));

            if (adder.upgradeIndex == 0)
            {
                fluidBoostAdder = adder;
            }
        }
        foreach (var item in upgradeObjects)
        {
            item.SetActive(propHandle.p->getUpgraded(0));
        }
    }

    protected override bool IsConnected()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    protected override bool IsSatisfied()
    {
        Node* node = propHandle.p->getNode(0).p;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            // Each of the first node's connection points is checked in turn, and the first one
            // found consuming sludge makes the vat satisfied. A consuming point carrying any other
            // fluid does not count.
            ConnectionPoint* connectedToPoint = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (connectedToPoint->consuming && connectedToPoint->staticItemType == FluidPrototypeId.Sludge)
            {
                return true;
            }
        }
        return false;
    }

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
