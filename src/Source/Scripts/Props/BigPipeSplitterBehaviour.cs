/*
 * A movable, refundable pipe splitter. Its animator shows it connected when the first connection
 * point of its first node is linked to something, and it never reports satisfied.
 */
using UnityEngine;

public class BigPipeSplitterBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public BigPipeSplitterBehaviour() : base(PropPrototypeId.BigPipeSplitter)
    {
    }

    public override bool IsRefundable => true;

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }

    protected override unsafe bool IsConnected()
    {
        return propHandle.p->getNode(0).p->getConnectionPoint(0).p->connectedTo != null;
    }

    protected override bool IsSatisfied()
    {
        return false;
    }
}
