/*
 * Shows a data panel's rack and research triggers. Update switches the rack on or off every frame
 * from upgrade slot 0. resetVisualisation copies the prop's three stored research ids into the
 * first three placement triggers under the rack. It hides any trigger set to None and gives each
 * other trigger its prerequisite research. The upgrade part is allowed to show only while the
 * panel is not upgraded.
 */
using UnityEngine;

public class DataPanelBehaviour : PropBehaviour
{
	public ResearchId _editorOnly_researchId1;

	public ResearchId _editorOnly_researchId2;

	public ResearchId _editorOnly_researchId3;

	public GameObject dataRack;

	public DataPanelBehaviour()
		: base(PropPrototypeId.DataPanel)
	{
	}

	public unsafe override void Update()
	{
		base.Update();
		dataRack.SetActive(propHandle.p->getUpgraded(0));
	}

	/// <summary>
	/// Returns the research that a given research requires, or Base when that research has no
	/// description entry.
	/// </summary>
	private static ResearchId LookupEnablingResearch(ResearchId researchId)
	{
		if (!Constants.researchDescriptions.TryGetValue(researchId, out var info))
		{
			return ResearchId.Base;
		}
		return info.requiredResearch;
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		// Inactive children are included because the rack can be switched off; this method needs
		// at least three triggers and assigns them in component order.
		ResearchNodePlacementTrigger[] triggers = dataRack.GetComponentsInChildren<ResearchNodePlacementTrigger>(includeInactive: true);
		triggers[0].researchId = propHandle.p->data.dataPanel.researchId1;
		if (triggers[0].researchId == ResearchId.None)
		{
			triggers[0].gameObject.SetActive(false);
		}
		else
		{
			triggers[0].gameObject.SetActive(true);
			triggers[0].enablingResearch = LookupEnablingResearch(triggers[0].researchId);
		}
		triggers[1].researchId = propHandle.p->data.dataPanel.researchId2;
		if (triggers[1].researchId == ResearchId.None)
		{
			triggers[1].gameObject.SetActive(false);
		}
		else
		{
			triggers[1].gameObject.SetActive(true);
			triggers[1].enablingResearch = LookupEnablingResearch(triggers[1].researchId);
		}
		triggers[2].researchId = propHandle.p->data.dataPanel.researchId3;
		if (triggers[2].researchId == ResearchId.None)
		{
			triggers[2].gameObject.SetActive(false);
		}
		else
		{
			triggers[2].gameObject.SetActive(true);
			triggers[2].enablingResearch = LookupEnablingResearch(triggers[2].researchId);
		}
		GetComponentInChildren<UpgradeAddPart>(includeInactive: true).SetAllowVisibility(!propHandle.p->getUpgraded(0));
	}
}
