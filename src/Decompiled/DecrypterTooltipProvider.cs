using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class DecrypterTooltipProvider : PropTooltipProvider
{
	private TooltipElement _fluidListTooltip;

	private List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();

	protected override bool showVerbose => true;

	public DecrypterTooltipProvider(PropHandle propHandle)
		: base(propHandle)
	{
	}

	public unsafe override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		List<VisualElement> list = base.createTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return list;
		}
		PropTooltipProvider.addActiveStatusTooltip(_propTooltip);
		Label label = new Label();
		label.text = "Input:";
		Label label2 = label;
		label2.AddToClassList("hudtext");
		label2.AddToClassList("tooltip-section-header");
		_propTooltip.Add(label2);
		ConnectionPointStatusElement connectionPointStatusElement = new ConnectionPointStatusElement();
		connectionPointStatusElement.AddToClassList("tooltip-input-item");
		connectionPointStatusElement.AddToClassList("tooltip-omni-input-item");
		connectionPointStatusElement.direction = "Input";
		connectionPointStatusElement.fluid = "Decrypt Fluid";
		connectionPointStatusElement.msg = "Not Connected";
		connectionPointStatusElement.SetCorrectness(correct: false);
		_propTooltip.Add(connectionPointStatusElement);
		Label label3 = new Label
		{
			name = "effort"
		};
		label3.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label3);
		VisualElement visualElement = new VisualElement();
		visualElement.AddToClassList("tooltip-rule");
		_propTooltip.extraContent.Add(visualElement);
		Label label4 = new Label();
		label4.text = "Upgrades:";
		Label label5 = label4;
		label5.AddToClassList("hudtext");
		label5.AddToClassList("tooltip-section-header");
		_propTooltip.extraContent.Add(label5);
		_upgradeElements.Clear();
		foreach (UpgradeSlotPrototype upgradeSlot in PropPrototypes.instance[PropPrototypeId.Decrypter].upgradeSlots)
		{
			UpgradeStatusElement upgradeStatusElement = new UpgradeStatusElement();
			upgradeStatusElement.upgradeName = upgradeSlot.upgradeName;
			upgradeStatusElement.upgradeDesc = upgradeSlot.desc;
			upgradeStatusElement.SetItem(upgradeSlot.itemType);
			upgradeStatusElement.SetActive(active: false);
			_upgradeElements.Add(upgradeStatusElement);
			_propTooltip.extraContent.Add(upgradeStatusElement);
		}
		_fluidListTooltip = BuildFluidListTooltip();
		list.Add(_fluidListTooltip);
		return list;
	}

	public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return;
		}
		Prop* p = propHandle.p;
		Node* p2 = p->getNode(0).p;
		bool satisfied = p2->satisfied;
		_propTooltip.Q<StatusElement>("satisfied").status = (satisfied ? "Active" : "Inactive");
		_propTooltip.Q<StatusElement>("satisfied").SetCorrectness(satisfied);
		ConnectionPoint* ptr = null;
		for (int i = 0; i < p2->connectionPointCount; i++)
		{
			ConnectionPoint* ptr2 = PiperMain.p.game.world.get(p2->getConnectionPoint(i));
			if (ptr2->connectionType == ConnectionPointType.Input)
			{
				ptr = ptr2;
				break;
			}
		}
		int num = 0;
		ConnectionPointStatusElement connectionPointStatusElement = _propTooltip.Q<ConnectionPointStatusElement>(null, "tooltip-omni-input-item");
		World world = PiperMain.p.game.world;
		if (ptr != null)
		{
			bool flag = ptr->connectedTo != null;
			FluidPrototypeId fluidPrototypeId = (flag ? world.get(ptr->connectedTo)->currentItemType : FluidPrototypeId.None);
			FluidPrototypeId fluidPrototypeId2 = ((ptr->staticItemType == FluidPrototypeId.None) ? fluidPrototypeId : ptr->staticItemType);
			if (fluidPrototypeId2 != FluidPrototypeId.None)
			{
				connectionPointStatusElement.SetFluid(fluidPrototypeId2);
			}
			else
			{
				connectionPointStatusElement.fluid = "Decrypt Fluid";
			}
			if (!flag)
			{
				connectionPointStatusElement.msg = "Not Connected";
				connectionPointStatusElement.SetCorrectness(correct: false);
			}
			else if (fluidPrototypeId == FluidPrototypeId.None)
			{
				connectionPointStatusElement.msg = "Empty Pipe";
				connectionPointStatusElement.SetCorrectness(correct: false);
			}
			else if (!Constants.decrypterNodeValues.ContainsKey(fluidPrototypeId))
			{
				connectionPointStatusElement.msg = "Wrong Fluid";
				connectionPointStatusElement.SetCorrectness(correct: false);
			}
			else
			{
				connectionPointStatusElement.msg = "Connected";
				connectionPointStatusElement.SetCorrectness(correct: true);
			}
			Constants.decrypterNodeValues.TryGetValue(fluidPrototypeId2, out var value);
			num = value.value;
			if (p->getUpgraded(0))
			{
				num *= 2;
			}
			UpdateFluidListTooltip(_fluidListTooltip, ptr);
		}
		_propTooltip.Q<Label>("effort").text = (satisfied ? ("Contributing " + num + " effort") : ("Would contribute " + num + " effort"));
		List<UpgradeSlotPrototype> upgradeSlots = PropPrototypes.instance[PropPrototypeId.Decrypter].upgradeSlots;
		int num2 = 0;
		foreach (UpgradeSlotPrototype item in upgradeSlots)
		{
			_upgradeElements[num2].SetActive(p->getUpgraded(item.group));
			num2++;
		}
	}

	public static TooltipElement BuildFluidListTooltip()
	{
		TooltipElement tooltipElement = new TooltipElement();
		Label label = new Label();
		label.text = "Decrypt Values:";
		Label label2 = label;
		label2.AddToClassList("hudtext");
		label2.AddToClassList("tooltip-section-header");
		tooltipElement.Add(label2);
		VisualElement visualElement = new VisualElement();
		visualElement.AddToClassList("fluid-list-header");
		Label label3 = new Label();
		label3.text = "Fluid";
		Label label4 = label3;
		label4.AddToClassList("header-fluid");
		Label label5 = new Label();
		label5.text = "Effort";
		Label label6 = label5;
		label6.AddToClassList("header-effort");
		visualElement.Add(label4);
		visualElement.Add(label6);
		tooltipElement.Add(visualElement);
		FluidPrototypeId[] decrypterNodeFluidTypes = Constants.decrypterNodeFluidTypes;
		foreach (FluidPrototypeId fluidPrototypeId in decrypterNodeFluidTypes)
		{
			int value = Constants.decrypterNodeValues[fluidPrototypeId].value;
			ConnectionPointStatusElement connectionPointStatusElement = new ConnectionPointStatusElement();
			connectionPointStatusElement.AddToClassList("tooltip-fluid-item");
			connectionPointStatusElement.direction = "";
			connectionPointStatusElement.SetFluid(fluidPrototypeId);
			connectionPointStatusElement.msg = $"{value}";
			connectionPointStatusElement.SetNeutral();
			tooltipElement.Add(connectionPointStatusElement);
		}
		return tooltipElement;
	}

	public unsafe static void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* inputPoint)
	{
		FluidPrototypeId fluidPrototypeId = ((inputPoint->connectedTo != null) ? PiperMain.p.game.world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None);
		List<ConnectionPointStatusElement> list = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-fluid-item").ToList();
		for (int i = 0; i < Constants.decrypterNodeFluidTypes.Length; i++)
		{
			bool highlighted = Constants.decrypterNodeFluidTypes[i] == fluidPrototypeId;
			list[i].SetNeutral();
			list[i].SetHighlighted(highlighted);
		}
	}
}
