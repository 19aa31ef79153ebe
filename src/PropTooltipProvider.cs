// --- PropTooltipProvider.cs ---
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Default tooltip provider for a prop, and the shared helpers that build and refresh status rows;
/// create returns this base class for any prototype it does not map to a subclass.
/// </summary>
public class PropTooltipProvider: TooltipProvider {
	/// <summary>
	/// Set only by the constructor, so a provider stays bound to one prop for its whole life.
	/// </summary>
	public PropHandle propHandle { get; private set; }

	/// <summary>
	/// Assigned only on the non-refund path of createTooltips; updateTooltips reads it through ?.,
	/// so an update before any create finds no status element and returns.
	/// </summary>
	protected PropTooltip _propTooltip;
	/// <summary>Override to parameterize <see cref="PropTooltip.Create"/>'s showVerbose flag.</summary>
	protected virtual bool showVerbose => false;

	public PropTooltipProvider(PropHandle propHandle) {
		this.propHandle = propHandle;
	}

	/// <summary>
	/// Dereferences the prop pointer and reads the IsRefundable flag from its prototype's prefab,
	/// so the handle must point at a live prop when this is read.
	/// </summary>
	protected unsafe bool isRefundable => PropPrototypes.instance[(*propHandle.p).prototypeId].prefab.IsRefundable;

	/// <summary>
	/// The PropRefund bit wins over every other tag: with PropRefund|Normal the result is the
	/// refund tooltip, or an empty list when the prototype isn't refundable. Otherwise the main
	/// PropTooltip is rebuilt and kept in _propTooltip for later updates.
	/// </summary>
	public virtual unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
		if ((requestedTags & TooltipRequestTags.PropRefund) != 0) {
			return isRefundable ? new List<VisualElement> { PropRefundInfoTooltip.Create(propHandle) } : new List<VisualElement>();
		}
		_propTooltip = PropTooltip.Create(propHandle, false, showVerbose);
		// The Active/Inactive row is added only when Normal is not requested and the prop has at
		// least one node, because it reports node 0.
		if (((requestedTags & TooltipRequestTags.Normal) == 0) && (*propHandle.p).nodeCount > 0) {
			addActiveStatusTooltip(_propTooltip);
		}
		return new List<VisualElement> { _propTooltip };
	}

	/// <summary>
	/// Repeats the early returns of createTooltips in the same order, so it touches the status row
	/// only in the cases where createTooltips added one.
	/// </summary>
	public virtual unsafe void updateTooltips(TooltipRequestTags requestedTags) {
		if ((requestedTags & TooltipRequestTags.PropRefund) != 0)
			return;
		if ((requestedTags & TooltipRequestTags.Normal) != 0)
			return;
		if ((*propHandle.p).nodeCount == 0)
			return;
		// The name "satisfied" is the one given to the element in addActiveStatusTooltip; that
		// lookup is how the row is found again.
		StatusElement statusEl = _propTooltip?.Q<StatusElement>("satisfied");
		if (statusEl == null)
			return;

		// Node 0's satisfied flag stands for the whole prop's active state, as in
		// updateActiveStatusTooltip.
		Node* activeNode = (*propHandle.p).getNode(0).p;
		var satisfied = (*activeNode).satisfied;

		statusEl.status = satisfied ? "Active" : "Inactive";
		statusEl.SetCorrectness(satisfied);
	}

	/// <summary>
	/// Adds a status row that starts as Inactive and marked incorrect until an update runs; the
	/// tooltip must contain an element with class "tooltip-heading-row" for the row to be placed.
	/// </summary>
	public static void addActiveStatusTooltip(TooltipElement tooltip) {
		StatusElement activeStatus = new StatusElement() {
			name = "satisfied",
			status = "Inactive",
		};
		activeStatus.SetCorrectness(false);
		tooltip.Q(className: "tooltip-heading-row").Add(activeStatus);
	}

	// Refreshes the status that addActiveStatusTooltip added: Active while node 0 is satisfied.
	public static unsafe void updateActiveStatusTooltip(PropHandle propHandle, TooltipElement tooltip) {
		StatusElement statusEl = tooltip.Q<StatusElement>("satisfied");
		if (statusEl == null || (*propHandle.p).nodeCount == 0)
			return;
		bool satisfied = (*(*propHandle.p).getNode(0).p).satisfied;
		statusEl.status = satisfied ? "Active" : "Inactive";
		statusEl.SetCorrectness(satisfied);
	}

	// A node counts as visible unless its NodeBody sits on an inactive GameObject.
	static unsafe bool nodeIsVisible(Node* node) {
		NodeBody body = (*node).body();
		// A node with no body counts as visible; only a body on an inactive GameObject hides it.
		return body == null || body.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Makes three passes over the prop's visible nodes: input rows, a scan that decides whether
	/// any output row will exist, then output rows. updateFluidOnlyNeedTooltip later finds these
	/// rows by class and matches them by position, so the skip rules here and there must stay
	/// identical. includeHeader governs only the "Inputs:" label.
	/// </summary>
	public static unsafe void addFluidOnlyNeedTooltip(PropHandle propHandle, TooltipElement tooltip, bool includeHeader = true) {
		var world = PiperMain.p.game.world;
		var prop = propHandle.p;

		// first, do inputs
		if (includeHeader) {
			Label propHeading = new Label();
			propHeading.text = $"Inputs:";
			propHeading.AddToClassList("hudtext");
			propHeading.AddToClassList("tooltip-section-header");

			tooltip.Add(propHeading);
		}

		for (int i = 0; i < (*prop).nodeCount; i++) {
			var node = world.get((*prop).getNode(i));

			if (!nodeIsVisible(node))
				continue;

			for (int j = 0; j < (*node).connectionPointCount; j++) {
				var point = world.get((*node).getConnectionPoint(j));

				var type = (*point).connectionType;

				// Unlike outputs, an input that has a passthrough pair still gets a row; only its
				// direction text changes to "Passthrough".
				if (type == ConnectionPointType.Input) {
					var key = (*point).staticItemType;

					// Points whose staticItemType is 0 get no row, here and in the update pass.
					if (key == 0)
						continue;

					var passthrough = PropLogic.nodeHasPassthroughPair(world, node, key);
					var connectedPoint = (*point).connectedTo;
					bool active = connectedPoint != null;
					bool correctFluid = false;

					ConnectionPointStatusElement satisfiedElement = new ConnectionPointStatusElement();
					satisfiedElement.AddToClassList("tooltip-input-item");

					string statusMsg = $"Not Connected";

					if (active) {
						// Here a connected pipe holding item type 0 does not match the nonzero
						// key, so it reads "Wrong Fluid"; updateFluidOnlyNeedTooltip shows "Pipe
						// Empty" in that case.
						var connectedFluid = (*world.get((*point).connectedTo)).currentItemType;

						correctFluid = connectedFluid == key;
						statusMsg = correctFluid ? $"Connected" : $"Wrong Fluid";
					}

					satisfiedElement.direction = passthrough ? $"Passthrough" : type.ToString();
					satisfiedElement.SetFluid(key);
					satisfiedElement.msg = statusMsg;
					// Marked correct only when a pipe is attached and its current item type equals
					// the point's static type.
					satisfiedElement.SetCorrectness(active && correctFluid);

					tooltip.Add(satisfiedElement);
				}
			}
		}

		// Set only by a visible output point with a nonzero key and no passthrough pair; the outer
		// loop condition and the break end the scan at the first such point.
		bool needsOutputsHeader = false;

		for (int i = 0; i < (*prop).nodeCount && !needsOutputsHeader; i++) {
			var node = world.get((*prop).getNode(i));
			if (!nodeIsVisible(node))
				continue;

			for (int j = 0; j < (*node).connectionPointCount; j++) {
				var point = world.get((*node).getConnectionPoint(j));
				if ((*point).connectionType != ConnectionPointType.Output)
					continue;

				var key = (*point).staticItemType;
				if (key == 0)
					continue;

				// Passthrough pairs render no output row, so they must not force the "Outputs:" label.
				bool passthroughOnNode = PropLogic.nodeHasPassthroughPair(world, node, key);
				if (!passthroughOnNode) {
					needsOutputsHeader = true;
					break;
				}
			}
		}

		// The rule and header are emitted only when at least one output row follows, so a prop
		// whose outputs are all passthrough shows no empty "Outputs:" section.
		if (needsOutputsHeader) {
			VisualElement rule = new VisualElement();
			rule.AddToClassList("tooltip-rule");
			tooltip.Add(rule);

			Label propHeading = new Label();
			propHeading.text = $"Outputs:";
			propHeading.AddToClassList("hudtext");
			propHeading.AddToClassList("tooltip-section-header");

			tooltip.Add(propHeading);

			for (int i = 0; i < (*prop).nodeCount; i++) {
				var node = world.get((*prop).getNode(i));

				if (!nodeIsVisible(node))
					continue;

				for (int j = 0; j < (*node).connectionPointCount; j++) {
					var point = world.get((*node).getConnectionPoint(j));

					var type = (*point).connectionType;

					if (type != ConnectionPointType.Output)
						continue;

					var key = (*point).staticItemType;

					if (key == 0)
						continue;

					var passthrough = PropLogic.nodeHasPassthroughPair(world, node, key);
					if (passthrough)
						continue;

					var satisfied = PropLogic.outputPointSatisfied(world, point);

					ConnectionPointStatusElement satisfiedElement = new ConnectionPointStatusElement();
					satisfiedElement.AddToClassList("tooltip-output-item");
					satisfiedElement.direction = type.ToString();
					satisfiedElement.SetFluid(key);
					satisfiedElement.msg = satisfied ? $"Active" : $"Inactive";
					satisfiedElement.SetCorrectness(satisfied);

					tooltip.Add(satisfiedElement);
				}
			}
		}
	}

	/// <summary>
	/// Rewrites the rows built by addFluidOnlyNeedTooltip in place, using counters j1 and j2 as
	/// indices into the rows found by class. The nth point that passes the filters maps to the nth
	/// row, so node visibility and point types must be the same as when the rows were built.
	/// </summary>
	public static unsafe void updateFluidOnlyNeedTooltip(PropHandle propHandle, TooltipElement tooltip) {
		var world = PiperMain.p.game.world;
		var prop = propHandle.p;

		// first, do inputs
		var inputElements = tooltip.Query<ConnectionPointStatusElement>(className: "tooltip-input-item").ToList();
		int j1 = 0;

		for (int i = 0; i < (*prop).nodeCount; i++) {
			var node = world.get((*prop).getNode(i));

			if (!nodeIsVisible(node))
				continue;

			for (int j = 0; j < (*node).connectionPointCount; j++) {
				var point = world.get((*node).getConnectionPoint(j));

				var type = (*point).connectionType;

				if (type == ConnectionPointType.Input) {
					var key = (*point).staticItemType;

					if (key == 0)
						continue;

					var passthrough = PropLogic.nodeHasPassthroughPair(world, node, key);

					var connectedPoint = (*point).connectedTo;
					bool active = connectedPoint != null;
					bool correctFluid = false;

					string statusMsg = $"Not Connected";

					if (active) {
						var connectedFluid = (*world.get((*point).connectedTo)).currentItemType;

						// A connected pipe whose current item type is 0 reads "Pipe Empty" and
						// stays marked incorrect, since correctFluid remains false.
						if (connectedFluid == 0) {
							statusMsg = $"Pipe Empty";
						} else {
							correctFluid = connectedFluid == key;
							statusMsg = correctFluid ? $"Connected" : $"Wrong Fluid";
						}
					}

					// Direction and fluid are written again along with the status, so an input row
					// also picks up a changed passthrough pairing.
					inputElements[j1].direction = passthrough ? $"Passthrough" : type.ToString();
					inputElements[j1].SetFluid(key);
					inputElements[j1].SetCorrectness(active && correctFluid);
					inputElements[j1].msg = statusMsg;

					j1++;
				}
			}
		}

		// then, do outputs
		var outputElements = tooltip.Query<ConnectionPointStatusElement>(className: "tooltip-output-item").ToList();

		// With no output rows the "Outputs:" section was never built, so the whole output pass is
		// skipped.
		if (outputElements.Count > 0) {
			int j2 = 0;

			for (int i = 0; i < (*prop).nodeCount; i++) {
				var node = world.get((*prop).getNode(i));

				if (!nodeIsVisible(node))
					continue;

				for (int j = 0; j < (*node).connectionPointCount; j++) {
					var point = world.get((*node).getConnectionPoint(j));

					var type = (*point).connectionType;

					if (type != ConnectionPointType.Output)
						continue;

					var key = (*point).staticItemType;

					if (key == 0)
						continue;

					var passthrough = PropLogic.nodeHasPassthroughPair(world, node, key);
					if (passthrough)
						continue;

					var satisfied = PropLogic.outputPointSatisfied(world, point);

					// Output rows update only message and correctness; direction and fluid were
					// fixed when the row was created.
					outputElements[j2].msg = satisfied ? $"Active" : $"Inactive";
					outputElements[j2].SetCorrectness(satisfied);

					j2++;
				}
			}
		}
	}

	/// <summary>
	/// Picks the provider subclass from the prop's prototype id, and several ids share one
	/// provider: Recycler, Splicer and Crimper all get SlotCrafterTooltipProvider. Unlisted ids
	/// fall through to this base class.
	/// </summary>
	public static unsafe PropTooltipProvider create(PropHandle prop) {
		switch ((*prop.p).prototypeId) {
		case PropPrototypeId.AccessServer:
			return new AccessServerTooltipProvider(prop);
		case PropPrototypeId.SourceSpark:
		case PropPrototypeId.SourceMultiOperations:
			return new MultiSourceTooltipProvider(prop);
		case PropPrototypeId.AreaFluidSourceAether:
		case PropPrototypeId.AreaFluidSourceSpark:
		case PropPrototypeId.AreaFluidSourceFixFoamSmall:
			return new AreaFluidSourceTooltipProvider(prop);
		case PropPrototypeId.BioVat:
			return new BioVatTooltipProvider(prop);
		case PropPrototypeId.Cauldron:
			return new CauldronTooltipProvider(prop);
		case PropPrototypeId.SecretCompartment:
		case PropPrototypeId.CollectableCart:
		case PropPrototypeId.CollectableChairBacked:
		case PropPrototypeId.CollectableChairControl:
		case PropPrototypeId.CollectableStool:
		case PropPrototypeId.CollectableScreen:
		case PropPrototypeId.CollectableKeyboard:
		case PropPrototypeId.CollectableCanisterLong:
		case PropPrototypeId.CollectableCanisterShort:
		case PropPrototypeId.PumpCapBox:
		case PropPrototypeId.CollectablePowerCell:
		case PropPrototypeId.CollectablePlasmaCell:
		case PropPrototypeId.CollectableStruct:
		case PropPrototypeId.CollectableGeneric:
		case PropPrototypeId.CollectableOverrideModule:
		case PropPrototypeId.CollectableComponent:
		case PropPrototypeId.CollectableHackSpike:
		case PropPrototypeId.CollectableGreenSlate:
		case PropPrototypeId.RemovableVentGrill:
		case PropPrototypeId.PanelCover2x1:
		case PropPrototypeId.PanelCover2x2:
		case PropPrototypeId.PanelCover2x3:
			return new CollectableItemTooltipProvider(prop);
		case PropPrototypeId.Collector:
			return new CollectorTooltipProvider(prop);
		case PropPrototypeId.Congealer:
			return new CongealerTooltipProvider(prop);
		case PropPrototypeId.Consolidator:
			return new ConsolidatorTooltipProvider(prop);
		case PropPrototypeId.ColdBooster:
			return new ColdBoosterTooltipProvider(prop);
		case PropPrototypeId.Decrypter:
			return new DecrypterTooltipProvider(prop);
		case PropPrototypeId.DoorSingleItem:
		case PropPrototypeId.DoorMaint:
		case PropPrototypeId.DoorGarageItem:
		case PropPrototypeId.DoorHatch:
		case PropPrototypeId.MassiveDoor:
		case PropPrototypeId.DoorSingleGlass:
		case PropPrototypeId.DoorTriplePanel:
		case PropPrototypeId.MaintLock:
			return new DoorTooltipProvider(prop);
		case PropPrototypeId.EndGoalSink:
			return new EndGoalSinkTooltipProvider(prop);
		case PropPrototypeId.FoamGen:
			return new FoamGenTooltipProvider(prop);
		case PropPrototypeId.FridgeZone:
			return new FridgeZoneTooltipProvider(prop);
		case PropPrototypeId.Loom:
			return new LoomTooltipProvider(prop);
		case PropPrototypeId.NanitePress:
			return new NanitePressTooltipProvider(prop);
		case PropPrototypeId.Fabricator:
		case PropPrototypeId.Keysmith:
		case PropPrototypeId.SocketStation:
		case PropPrototypeId.Recycler:
		case PropPrototypeId.TankDrainer:
		case PropPrototypeId.Compressor:
		case PropPrototypeId.Splicer:
		case PropPrototypeId.Crimper:
			return new SlotCrafterTooltipProvider(prop);
		case PropPrototypeId.RefreshableBox:
		case PropPrototypeId.RefreshableTank:
			return new PlayerBuiltRefreshableLootTooltipProvider(prop);
		case PropPrototypeId.LootablePanel:
		case PropPrototypeId.ToolRack:
		case PropPrototypeId.OverheadLocker:
		case PropPrototypeId.OxyRack:
		case PropPrototypeId.CanisterRack:
			return new RefreshableLootTooltipProvider(prop);
		case PropPrototypeId.Reducer:
			return new ReducerTooltipProvider(prop);
		case PropPrototypeId.Refinery:
			return new RefineryTooltipProvider(prop);
		case PropPrototypeId.Replicator:
			return new ReplicatorTooltipProvider(prop);
		case PropPrototypeId.ResearchNode:
			return new ResearchNodeTooltipProvider(prop);
		case PropPrototypeId.Scrubber:
			return new ScrubberTooltipProvider(prop);
		case PropPrototypeId.Siphon:
			return new SiphonTooltipProvider(prop);
		case PropPrototypeId.Sublimator:
			return new SublimatorTooltipProvider(prop);
		case PropPrototypeId.SubstrateMaker:
			return new SubstrateMakerTooltipProvider(prop);
		case PropPrototypeId.UnpackerBooster:
			return new UnpackerBoosterTooltipProvider(prop);
		case PropPrototypeId.UnpackerOutlet:
			return new UnpackerOutletTooltipProvider(prop);
		case PropPrototypeId.UnpackerPlatform:
			return new UnpackerPlatformTooltipProvider(prop);
		default:
			return new PropTooltipProvider(prop);
		}
	}
}
