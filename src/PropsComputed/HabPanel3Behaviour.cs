/*
 * Drives a multi-part collectable's panel indicators and door from prop state. Every panel-removed
 * indicator shows whether part 0 is collected. The door animator's openness integer is the number
 * of the prop's nodes that are currently satisfied. During updates, door access shows only when
 * exactly four nodes are satisfied.
 */
using UnityEngine;

public class HabPanel3Behaviour : MultiPartCollectable
{
	public BaseIndicator[] panelRemovedIndicators;

	public Animator doorAnimator;

	public BaseIndicator doorAccessIndicator;

	public HabPanel3Behaviour()
		: base(PropPrototypeId.HabPanel3)
	{
	}

	public unsafe override void updateVisualisation()
	{
		base.updateVisualisation();
		foreach (BaseIndicator indicator in panelRemovedIndicators)
		{
			indicator.SetState(propHandle.p->data.multiPart.getCollected(0));
		}
		int satisfiedNodes = 0;
		for (int j = 0; j < propHandle.p->nodeCount; j++)
		{
			if (PiperMain.p.game.world.get(propHandle.p->getNode(j))->satisfied)
			{
				satisfiedNodes++;
			}
		}
		doorAnimator.SetInteger("openness", satisfiedNodes);
		doorAccessIndicator.SetState(satisfiedNodes == 4);
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		bool collected = propHandle.p->data.multiPart.getCollected(0);
		foreach (BaseIndicator indicator in panelRemovedIndicators)
		{
			indicator.SetState(collected, instant: true);
		}
		// Reset forces access off without looking at the nodes, and the next update sets it from
		// the count.
		doorAccessIndicator.SetState(false, instant: true);
		int satisfiedNodes = 0;
		for (int j = 0; j < propHandle.p->nodeCount; j++)
		{
			if (PiperMain.p.game.world.get(propHandle.p->getNode(j))->satisfied)
			{
				satisfiedNodes++;
			}
		}
		doorAnimator.SetInteger("openness", satisfiedNodes);
	}
}
