/*
 * Feeds the machine animation base with two checks on the prop's first network node, and exposes
 * the handle and GameObject that moving the reducer needs; it is refundable.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ReducerBehaviour : AnimatedMachineBehaviour, IAmMovable {
    public ReducerBehaviour() : base(PropPrototypeId.Reducer) { }

    public override bool IsRefundable => true;
    public PropHandle GetHandle() => propHandle;
    public GameObject GetGameObject() => gameObject;

    protected unsafe override bool IsConnected() {
        return propHandle.p->getNode(0).p->satisfied;
    }

    /// <summary>
    /// Returns true as soon as any connection point of node 0 is consuming; a node with zero
    /// connection points gives false.
    /// </summary>
    protected unsafe override bool IsSatisfied() {
        Node* node = propHandle.p->getNode(0).p;
        for(int i=0;i<node->connectionPointCount;i++) {
            if(PiperMain.p.game.world.get(node->getConnectionPoint(i))->consuming) {
                return true;
            }
        }
        return false;
    }
}
