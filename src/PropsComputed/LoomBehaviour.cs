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
		Node* ptr = propHandle.p->getNode(0).p;
		return ptr->satisfied;
	}

	protected unsafe override bool IsSatisfied()
	{
		Node* ptr = propHandle.p->getNode(0).p;
		for (int i = 0; i < ptr->connectionPointCount; i++)
		{
			ConnectionPoint* ptr2 = PiperMain.p.game.world.get(ptr->getConnectionPoint(i));
			if (ptr2->consuming)
			{
				return true;
			}
		}
		return false;
	}
}
