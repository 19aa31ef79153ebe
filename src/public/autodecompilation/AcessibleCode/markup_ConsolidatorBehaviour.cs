using UnityEngine;

public class ConsolidatorBehaviour : AnimatedMachineBehaviour, IAmMovable
{
	public StackOutputSlotContinuous outputSlot;

	public BaseIndicator workingIndicator;

	public ConsolidatorBehaviour()
		: base(PropPrototypeId.Consolidator)
	{
	}

	public override bool IsRefundable => true;

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public unsafe override void Update()
	{
		base.Update();
		if (EntityId.ToULong(gameObject.GetEntityId()) % 12uL != PiperMain.p.game.world.data.currentTick % 12uL)
		{
			return;
		}
		Prop* ptr = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.Consolidator);
		if (ptr == null)
		{
			return;
		}
		int num = 0;
		for (int i = 0; i < ptr->nodeCount; i++)
		{
			if (PiperMain.p.game.world.get(ptr->getNode(i))->satisfied)
			{
				num++;
			}
		}
		int num2 = 300;
		outputSlot.SetAmount(ptr->data.itemMaker.storedCount);
		outputSlot.maxAmount = num2;
		if (workingIndicator != null)
		{
			workingIndicator.SetState(num > 0, false);
		}
	}

	public override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		workingIndicator?.SetState(false, instant: true);
	}

	protected unsafe override bool IsConnected()
	{
		for (int i = 0; i < propHandle.p->nodeCount; i++)
		{
			if (propHandle.p->getNode(i).p->satisfied)
			{
				return true;
			}
		}
		return false;
	}

	protected unsafe override bool IsSatisfied()
	{
		return propHandle.p->data.itemMaker.storedCount < propHandle.p->data.itemMaker.maxStored;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
