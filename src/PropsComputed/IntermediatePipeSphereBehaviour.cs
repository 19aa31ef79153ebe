/*
 * Gives a pipe junction sphere access to its first node. On reset, it sizes the sphere's collider
 * to the radius of the pipe type on that node's first connection point.
 */
using UnityEngine;

public class IntermediatePipeSphereBehaviour : PropBehaviour
{
    public IntermediatePipeSphereBehaviour()
        : base(PropPrototypeId.IntermediatePipeSphere)
    {
    }

    public unsafe Node* getNode()
    {
        return this.propHandle.p->getNode(0).p;
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        Prop* p = this.propHandle.p;
        Node* node = PiperMain.p.game.world.get(p->getNode(0));
        ConnectionPoint* point = PiperMain.p.game.world.get(node->getConnectionPoint(0));
        // The pipe type must be a valid index into the radii table.
        float r = Constants.pipeTypeRadii[point->pipeType];
        base.GetComponent<SphereCollider>().radius = r;
    }
}
