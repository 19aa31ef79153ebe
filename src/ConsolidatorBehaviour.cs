/*
 * Animated machine for the consolidator. It copies the prop's stored item count onto an output
 * slot and turns the working indicator on while any node is satisfied. It counts as connected when
 * any node is satisfied, and as satisfied while the stored count is below maxStored.
 */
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
		// This spreads the refresh across instances, one tick in 12, by entity id: an id of 25
		// runs on frames where the current tick modulo 12 is 1.
		if (EntityId.ToULong(gameObject.GetEntityId()) % 12uL != PiperMain.p.game.world.data.currentTick % 12uL)
		{
			return;
		}
		Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.Consolidator);
		if (prop == null)
		{
			return;
		}
		int satisfiedNodes = 0;
		for (int i = 0; i < prop->nodeCount; i++)
		{
			if (PiperMain.p.game.world.get(prop->getNode(i))->satisfied)
			{
				satisfiedNodes++;
			}
		}
		// The slot's maximum is fixed at 300 here and does not depend on the prop's maxStored.
		int maxAmount = 300;
		outputSlot.SetAmount(prop->data.itemMaker.storedCount);
		outputSlot.maxAmount = maxAmount;
		if (workingIndicator != null)
		{
			workingIndicator.SetState(satisfiedNodes > 0, false);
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
