/*
 * Shows the power-cell replacement on a multi-part collectable. Once upgrade 0 is set, the
 * replacement cell object and every power-cell working indicator turn on. The panel-removed
 * indicator shows only while part 0 is collected and that upgrade is not yet set. Updates animate
 * the indicators, and a reset snaps them.
 */
using UnityEngine;

public class HabPanel5Behaviour : MultiPartCollectable
{
	public BaseIndicator panelRemovedIndicator;

	public GameObject replacedCell;

	public BaseIndicator[] powerCellWorkingIndicator;

	public HabPanel5Behaviour()
		: base(PropPrototypeId.HabPanel5)
	{
	}

	public unsafe override void updateVisualisation()
	{
		base.updateVisualisation();
		panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0) && !propHandle.p->getUpgraded(0));
		replacedCell.SetActive(propHandle.p->getUpgraded(0));
		foreach (BaseIndicator indicator in powerCellWorkingIndicator)
		{
			indicator.SetState(propHandle.p->getUpgraded(0));
		}
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		foreach (BaseIndicator indicator in powerCellWorkingIndicator)
		{
			indicator.SetState(propHandle.p->getUpgraded(0), instant: true);
		}
		panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0) && !propHandle.p->getUpgraded(0), instant: true);
		replacedCell.SetActive(propHandle.p->getUpgraded(0));
	}
}
