/*
 * Interaction on a connector rack that switches the two-point placer into placing a new rack of
 * the same prototype, preset to as many connections as the rack has free. The free count drives
 * both whether the action is enabled and the preset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Starts placing a new rack connected to this rack's free connections (TwoPointPlacerInteraction with a connectTarget
/// and presetCount).
/// </summary>
public class RackExtendTrigger: MonoBehaviour, IInteractable, TooltipProvider {
	public ConnectorRackBehaviour rack;

	public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
		text = "Place connected rack";
		// Counts nodes that have at least one free point, as freeConnectors does.
		actionEnabled = FreeConnectorCount() > 0;
		errorMessage = actionEnabled ? "" : "No free connections";
	}

	public unsafe void Interact(InteractionMode interactionMode) {
		var placer = FindObjectOfType<TwoPointPlacerInteraction>();
		var selector = FindObjectOfType<InteractionModeSelector>();
		if (placer == null || !selector.allModes.Contains(placer)) {
			Debug.LogError("RackExtendTrigger: TwoPointPlacerInteraction is missing or not in InteractionModeSelector.allModes.");
			return;
		}
		// A rack whose handle no longer resolves gives no placement.
		Prop* source = PiperMain.p.game.world.tryGet(rack.propHandle);
		if (source == null)
			return;
		int freeCount = FreeConnectorCount();
		if (freeCount == 0)
			return;
		// The source handle lets the placer link the new rack back to this one.
		placer.currentlyPlacing = (*source).prototypeId;
		placer.connectTarget = rack.propHandle;
		placer.presetCount = freeCount;
		placer.hasPresetStart = false;
		placer.cameFromSuperTool = true;
		selector.SkipToMode(placer);
	}

	unsafe int FreeConnectorCount() {
		World world = PiperMain.p.game.world;
		Prop* rack = world.tryGet(this.rack.propHandle);
		// A missing prop counts as zero free connections, which disables the action.
		return rack == null ? 0 : RackBridge.freeConnectors(world, rack).Count;
	}

	public bool IsInteractable(InteractionMode interactionMode) => true;

	public GameObject GetGameObject() => gameObject;
	public List<VisualElement> createTooltips(TooltipRequestTags requestedTags) => new List<VisualElement>();
	public void updateTooltips(TooltipRequestTags requestedTags) {
	}
}
