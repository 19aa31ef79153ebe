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
		BaseIndicator[] array = panelRemovedIndicators;
		foreach (BaseIndicator obj in array)
		{
			obj.SetState(propHandle.p->data.multiPart.getCollected(0));
		}
		int num = 0;
		for (int j = 0; j < propHandle.p->nodeCount; j++)
		{
			if (PiperMain.p.game.world.get(propHandle.p->getNode(j))->satisfied)
			{
				num++;
			}
		}
		doorAnimator.SetInteger("openness", num);
		doorAccessIndicator.SetState(num == 4);
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		bool collected = propHandle.p->data.multiPart.getCollected(0);
		BaseIndicator[] array = panelRemovedIndicators;
		foreach (BaseIndicator obj in array)
		{
			obj.SetState(collected, instant: true);
		}
		doorAccessIndicator.SetState(false, instant: true);
		int num = 0;
		for (int j = 0; j < propHandle.p->nodeCount; j++)
		{
			if (PiperMain.p.game.world.get(propHandle.p->getNode(j))->satisfied)
			{
				num++;
			}
		}
		doorAnimator.SetInteger("openness", num);
	}
}
