/*
 * Animated machine for the Loom prototype that is refundable and movable. It counts as connected
 * when its first node is satisfied. It counts as satisfied when any connection point on that node
 * is consuming, and a node with no points counts as unsatisfied.
 */
using UnityEngine;

public class LoomBehaviour : AnimatedMachineBehaviour, IAmMovable
{
	public override bool IsRefundable => true;

	public LoomBehaviour()
		: base(PropPrototypeId.Loom)
	{
	}

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return base.gameObject;
	}

	protected unsafe override bool IsConnected()
	{
		return propHandle.p->getNode(0).p->satisfied;
	}

	protected unsafe override bool IsSatisfied()
	{
		Node* node = propHandle.p->getNode(0).p;
		for (int i = 0; i < node->connectionPointCount; i++)
		{
			ConnectionPoint* point = PiperMain.p.game.world.get(node->getConnectionPoint(i));
			if (point->consuming)
			{
				return true;
			}
		}
		return false;
	}
}
