/*
 * Drives the replicator prop's machine state and animation from the connection points of its first
 * node. IsConnected reports that node's satisfied flag, IsSatisfied is true once any of its
 * connection points is consuming, and Update scales the animator's workspeed by how many input
 * points are consuming.
 */
using UnityEngine;

public class ReplicatorBehavior : AnimatedMachineBehaviour
{
    public ReplicatorBehavior() : base(PropPrototypeId.Replicator)
    {
    }

    public override bool IsRefundable => true;

    protected override unsafe bool IsConnected()
    {
        var node = propHandle.p->getNode(0).p;
        return node->satisfied;
    }

    protected override unsafe bool IsSatisfied()
    {
        var node = propHandle.p->getNode(0).p;

        for (var i = 0; i < node->connectionPointCount; i++)
        {
            var connectionHandle = node->getConnectionPoint(i);
            var cp = PiperMain.p.game.world.get(connectionHandle);

            if (cp->consuming)
                return true;
        }

        return false;
    }

    public override unsafe void Update()
    {
        base.Update();

        var node = propHandle.p->getNode(0).p;
        var numActiveInputs = 0;
        for (var i = 0; i < node->connectionPointCount; i++)
        {
            var connectionHandle = node->getConnectionPoint(i);
            var cp = PiperMain.p.game.world.get(connectionHandle);

            if (cp->connectionType == ConnectionPointType.Input && cp->consuming)
                numActiveInputs++;
        }
        
        // Each consuming input adds 0.25 to a base speed of 0.9, so two active inputs give 1.4.
        GetComponent<Animator>().SetFloat("workspeed", 0.9f + numActiveInputs * 0.25f);
    }
}
