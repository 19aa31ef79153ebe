/*
 * Movable, refundable animated machine for the congealer. It counts as connected when the prop's
 * first node is satisfied.
 */
using UnityEngine;

public class CongealerBehaviour : AnimatedMachineBehaviour, IAmMovable
{
	public override bool IsRefundable => true;

	public CongealerBehaviour()
		: base(PropPrototypeId.Congealer)
	{
	}

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	protected unsafe override bool IsConnected()
	{
		return propHandle.p->getNode(0).p->satisfied;
	}

	/// <summary>
	/// It counts as satisfied once any connection point on that first node is consuming; a node
	/// with no points gives false.
	/// </summary>
	protected unsafe override bool IsSatisfied()
	{
		Node* node = propHandle.p->getNode(0).p;
		for (int i = 0; i < node->connectionPointCount; i++)
		{
			if (PiperMain.p.game.world.get(node->getConnectionPoint(i))->consuming)
			{
				return true;
			}
		}
		return false;
	}
}
