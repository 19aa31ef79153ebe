/*
 * Drives the cauldron's upgrade visuals and animator flags. resetVisualisation sets every child
 * adder, caches the upgrade-0 adder and toggles upgradeObjects. updateVisualisation repeats that
 * work with the cached adder, so a reset must come first. The cauldron counts as connected when
 * its first node is satisfied, and as satisfied when any connection point on that node is
 * consuming.
 */
using UnityEngine;

public unsafe class CauldronBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public GameObject[] upgradeObjects;
    private UpgradeAddPart fluidBoostAdder;

    public override bool IsRefundable => true;

    public CauldronBehaviour() : base(PropPrototypeId.Cauldron)
    {
    }

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }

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
            // Each adder starts hidden if its own upgrade is already applied, not only the
            // upgrade-0 adder that gets cached.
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
        for (ushort i = 0; i < propHandle.p->nodeCount; i++)
        {
            Node* node = propHandle.p->getNode(0).p;
            for (int j = 0; j < node->connectionPointCount; j++)
            {
                // Any consuming connection point is enough, whatever fluid it carries. The bio
                // vat, by contrast, also requires sludge.
                ConnectionPoint* connectedToPoint = PiperMain.p.game.world.get(node->getConnectionPoint(j));
                if (connectedToPoint->consuming)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
