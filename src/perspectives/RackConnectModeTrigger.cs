using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Opens the rack-to-rack connect mode (RackConnectInteraction) with this rack as its source.
/// </summary>
public class RackConnectModeTrigger: MonoBehaviour, IInteractable, TooltipProvider {
	public ConnectorRackBehaviour rack;

	public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
		text = "Connect to rack";
		// Always offered, even when this rack has no free connection.
		actionEnabled = true;
		errorMessage = "";
	}

	public void Interact(InteractionMode interactionMode) {
		var mode = FindObjectOfType<RackConnectInteraction>();
		var selector = FindObjectOfType<InteractionModeSelector>();
		// The mode must be registered in allModes. Otherwise this logs and changes nothing.
		if (mode == null || !selector.allModes.Contains(mode)) {
			Debug.LogError("RackConnectModeTrigger: RackConnectInteraction is missing or not in InteractionModeSelector.allModes.");
			return;
		}
		// Both fields are set before SkipToMode, so the mode is entered with them already filled
		// in.
		mode.sourceRack = rack.propHandle;
		mode.cameFromSuperTool = true;
		selector.SkipToMode(mode);
	}

	public bool IsInteractable(InteractionMode interactionMode) => true;

	public GameObject GetGameObject() => gameObject;
	public List<VisualElement> createTooltips(TooltipRequestTags requestedTags) => new List<VisualElement>();
	public void updateTooltips(TooltipRequestTags requestedTags) {
	}
}

/// <summary>Collider on a rack's connection node; resolves the node and its first free connection point.</summary>
public class RackConnectorCollider: MonoBehaviour {
	NodeBody _nodeBody;

	NodeBody nodeBody {
		get {
			// Caches the lookup on first use. Unity's null check also refetches if the component
			// was destroyed.
			if (_nodeBody != null) {
				return _nodeBody;
			}
			return _nodeBody = GetComponent<NodeBody>();
		}
	}

	public unsafe Node* getNode() => nodeBody.getNode();

	/// <summary>First free connection point of this node; null when all are busy.</summary>
	public unsafe ConnectionPointBody GetFreePoint() {
		World world = PiperMain.p.game.world;
		ConnectionPointHandle free = firstFreePoint(world, getNode());
		// Null when every point on the node is busy.
		return free == ConnectionPointHandle.Null ? null : (*world.get(free)).body();
	}

	/// <summary>First free connection point of a node, or Null when all are busy.</summary>
	public static unsafe ConnectionPointHandle firstFreePoint(World world, Node* node) {
		// Picks the lowest-index free point. A point counts as free when its connectedTo is Null.
		for (int i = 0; i < (*node).connectionPointCount; i++) {
			ConnectionPointHandle point = (*node).getConnectionPoint(i);
			if ((*world.get(point)).connectedTo == ConnectionPointHandle.Null)
				return point;
		}
		return ConnectionPointHandle.Null;
	}
}
