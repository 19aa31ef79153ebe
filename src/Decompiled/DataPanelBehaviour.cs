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

	private static ResearchId LookupEnablingResearch(ResearchId researchId)
	{
		if (!Constants.researchDescriptions.TryGetValue(researchId, out var value))
		{
			return ResearchId.Base;
		}
		return value.requiredResearch;
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		ResearchNodePlacementTrigger[] componentsInChildren = dataRack.GetComponentsInChildren<ResearchNodePlacementTrigger>(includeInactive: true);
		componentsInChildren[0].researchId = propHandle.p->data.dataPanel.researchId1;
		if (componentsInChildren[0].researchId == ResearchId.None)
		{
			((Component)componentsInChildren[0]).gameObject.SetActive(false);
		}
		else
		{
			((Component)componentsInChildren[0]).gameObject.SetActive(true);
			componentsInChildren[0].enablingResearch = LookupEnablingResearch(componentsInChildren[0].researchId);
		}
		componentsInChildren[1].researchId = propHandle.p->data.dataPanel.researchId2;
		if (componentsInChildren[1].researchId == ResearchId.None)
		{
			((Component)componentsInChildren[1]).gameObject.SetActive(false);
		}
		else
		{
			((Component)componentsInChildren[1]).gameObject.SetActive(true);
			componentsInChildren[1].enablingResearch = LookupEnablingResearch(componentsInChildren[1].researchId);
		}
		componentsInChildren[2].researchId = propHandle.p->data.dataPanel.researchId3;
		if (componentsInChildren[2].researchId == ResearchId.None)
		{
			((Component)componentsInChildren[2]).gameObject.SetActive(false);
		}
		else
		{
			((Component)componentsInChildren[2]).gameObject.SetActive(true);
			componentsInChildren[2].enablingResearch = LookupEnablingResearch(componentsInChildren[2].researchId);
		}
		UpgradeAddPart componentInChildren = ((Component)this).GetComponentInChildren<UpgradeAddPart>(includeInactive: true);
		componentInChildren.SetAllowVisibility(!propHandle.p->getUpgraded(0));
	}
}
