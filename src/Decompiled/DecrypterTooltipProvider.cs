/*
 * Builds and refreshes the decrypter tooltip. It shows an active status, an input connection line,
 * an effort line and a row per upgrade slot, plus a separate table of decrypt fluids with their
 * effort values. createTooltips makes the elements and keeps the upgrade rows and the table in
 * fields. updateTooltips reads the prop's first node and finds its input point. It then rewrites
 * the status, connection message, effort and upgrade states, and highlights the connected fluid in
 * the table. It depends on createTooltips having run with Normal tags, because it indexes the
 * stored rows and queries elements by name and class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class DecrypterTooltipProvider : PropTooltipProvider
{
	/// <summary>
	/// Refreshed only when the node has an input point.
	/// </summary>
	private TooltipElement _fluidListTooltip;

	/// <summary>
	/// Holds one row per Decrypter upgrade slot in prototype order; updateTooltips indexes it in
	/// that same order.
	/// </summary>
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
		// updateTooltips later expects a StatusElement named "satisfied" in this tooltip.
		PropTooltipProvider.addActiveStatusTooltip(_propTooltip);
		Label inputHeading = new Label();
		inputHeading.text = "Input:";
		inputHeading.AddToClassList("hudtext");
		inputHeading.AddToClassList("tooltip-section-header");
		_propTooltip.Add(inputHeading);
		ConnectionPointStatusElement connectionPointStatusElement = new ConnectionPointStatusElement();
		connectionPointStatusElement.AddToClassList("tooltip-input-item");
		// This class is the key updateTooltips uses to find this element again.
		connectionPointStatusElement.AddToClassList("tooltip-omni-input-item");
		connectionPointStatusElement.direction = "Input";
		connectionPointStatusElement.fluid = "Decrypt Fluid";
		connectionPointStatusElement.msg = "Not Connected";
		// The element starts as not connected and incorrect until the first update.
		connectionPointStatusElement.SetCorrectness(correct: false);
		_propTooltip.Add(connectionPointStatusElement);
		Label effortLabel = new Label
		{
			name = "effort"
		};
		effortLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(effortLabel);
		VisualElement visualElement = new VisualElement();
		visualElement.AddToClassList("tooltip-rule");
		_propTooltip.extraContent.Add(visualElement);
		Label upgradesHeading = new Label();
		upgradesHeading.text = "Upgrades:";
		upgradesHeading.AddToClassList("hudtext");
		upgradesHeading.AddToClassList("tooltip-section-header");
		_propTooltip.extraContent.Add(upgradesHeading);
		// The list is cleared so a repeated build does not leave extra rows that would break the
		// index pairing with the slots.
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
		Node* node = p->getNode(0).p;
		bool satisfied = node->satisfied;
		_propTooltip.Q<StatusElement>("satisfied").status = (satisfied ? "Active" : "Inactive");
		_propTooltip.Q<StatusElement>("satisfied").SetCorrectness(satisfied);
		// The first connection point of type Input is used; if none exists, effort stays 0 and the
		// connection line keeps its earlier text.
		ConnectionPoint* inputPoint = null;
		for (int i = 0; i < node->connectionPointCount; i++)
		{
			ConnectionPoint* point = PiperMain.p.game.world.get(node->getConnectionPoint(i));
			if (point->connectionType == ConnectionPointType.Input)
			{
				inputPoint = point;
				break;
			}
		}
		int effort = 0;
		ConnectionPointStatusElement connectionPointStatusElement = _propTooltip.Q<ConnectionPointStatusElement>(null, "tooltip-omni-input-item");
		World world = PiperMain.p.game.world;
		if (inputPoint != null)
		{
			bool connected = inputPoint->connectedTo != null;
			// This is the fluid currently held by the point on the other end, or None when
			// unconnected.
			FluidPrototypeId connectedFluid = (connected ? world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None);
			// A fixed item type on the input takes priority over the connected fluid for the shown
			// fluid and for effort.
			FluidPrototypeId decryptFluid = ((inputPoint->staticItemType == FluidPrototypeId.None) ? connectedFluid : inputPoint->staticItemType);
			if (decryptFluid != FluidPrototypeId.None)
			{
				connectionPointStatusElement.SetFluid(decryptFluid);
			}
			else
			{
				connectionPointStatusElement.fluid = "Decrypt Fluid";
			}
			// Messages are checked in order: not connected, then empty pipe, then a fluid with no
			// decrypt value, and otherwise connected.
			if (!connected)
			{
				connectionPointStatusElement.msg = "Not Connected";
				connectionPointStatusElement.SetCorrectness(correct: false);
			}
			else if (connectedFluid == FluidPrototypeId.None)
			{
				connectionPointStatusElement.msg = "Empty Pipe";
				connectionPointStatusElement.SetCorrectness(correct: false);
			}
			else if (!Constants.decrypterNodeValues.ContainsKey(connectedFluid))
			{
				connectionPointStatusElement.msg = "Wrong Fluid";
				connectionPointStatusElement.SetCorrectness(correct: false);
			}
			else
			{
				connectionPointStatusElement.msg = "Connected";
				connectionPointStatusElement.SetCorrectness(correct: true);
			}
			// Effort comes from the shown fluid rather than the connected one, so a fixed input
			// type shows its value even when unconnected; for example, a value of 5 with upgrade
			// slot 0 gives 10.
			Constants.decrypterNodeValues.TryGetValue(decryptFluid, out var nodeValue);
			effort = nodeValue.value;
			if (p->getUpgraded(0))
			{
				effort *= 2;
			}
			UpdateFluidListTooltip(_fluidListTooltip, inputPoint);
		}
		// The wording depends on whether the node is currently satisfied.
		_propTooltip.Q<Label>("effort").text = (satisfied ? ("Contributing " + effort + " effort") : ("Would contribute " + effort + " effort"));
		List<UpgradeSlotPrototype> upgradeSlots = PropPrototypes.instance[PropPrototypeId.Decrypter].upgradeSlots;
		int index = 0;
		foreach (UpgradeSlotPrototype slot in upgradeSlots)
		{
			// Each row's active state is read from the upgrade group of its slot.
			_upgradeElements[index].SetActive(p->getUpgraded(slot.group));
			index++;
		}
	}

	/// <summary>
	/// Builds one row per decrypt fluid in decrypterNodeFluidTypes order, each tagged
	/// tooltip-fluid-item and showing its effort value in a neutral state.
	/// </summary>
	public static TooltipElement BuildFluidListTooltip()
	{
		TooltipElement tooltipElement = new TooltipElement();
		Label heading = new Label();
		heading.text = "Decrypt Values:";
		heading.AddToClassList("hudtext");
		heading.AddToClassList("tooltip-section-header");
		tooltipElement.Add(heading);
		VisualElement visualElement = new VisualElement();
		visualElement.AddToClassList("fluid-list-header");
		Label fluidHeader = new Label();
		fluidHeader.text = "Fluid";
		fluidHeader.AddToClassList("header-fluid");
		Label effortHeader = new Label();
		effortHeader.text = "Effort";
		effortHeader.AddToClassList("header-effort");
		visualElement.Add(fluidHeader);
		visualElement.Add(effortHeader);
		tooltipElement.Add(visualElement);
		foreach (FluidPrototypeId fluidPrototypeId in Constants.decrypterNodeFluidTypes)
		{
			int effort = Constants.decrypterNodeValues[fluidPrototypeId].value;
			ConnectionPointStatusElement connectionPointStatusElement = new ConnectionPointStatusElement();
			connectionPointStatusElement.AddToClassList("tooltip-fluid-item");
			connectionPointStatusElement.direction = "";
			connectionPointStatusElement.SetFluid(fluidPrototypeId);
			connectionPointStatusElement.msg = $"{effort}";
			connectionPointStatusElement.SetNeutral();
			tooltipElement.Add(connectionPointStatusElement);
		}
		return tooltipElement;
	}

	/// <summary>
	/// Highlights only the row whose fluid matches the connected fluid, ignoring any fixed input
	/// type; when nothing is connected the connected fluid is None.
	/// </summary>
	public unsafe static void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* inputPoint)
	{
		FluidPrototypeId connectedFluid = ((inputPoint->connectedTo != null) ? PiperMain.p.game.world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None);
		List<ConnectionPointStatusElement> list = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-fluid-item").ToList();
		// Rows are paired by index, so the table must hold one row per fluid type in the same
		// order BuildFluidListTooltip created them.
		for (int i = 0; i < Constants.decrypterNodeFluidTypes.Length; i++)
		{
			bool highlighted = Constants.decrypterNodeFluidTypes[i] == connectedFluid;
			list[i].SetNeutral();
			list[i].SetHighlighted(highlighted);
		}
	}
}
