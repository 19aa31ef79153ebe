/*
 * Junk prop that can be disintegrated and whose mesh is picked from stored prop data. Disintegrate
 * does not remove anything itself; it only queues a request naming this prop on the input action
 * manager. A needed item of None makes it free. Otherwise the inventory must hold at least one of
 * that item, and GetCost reports it.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class JunkObjectBehavior : PropBehaviour, IDisintegrate
{
	[FormerlySerializedAs("givenItem")]
	public InventoryItemPrototypeId editorOnly_givenItem;

	[FormerlySerializedAs("neededItem")]
	public InventoryItemPrototypeId editorOnly_neededItem;

	public Mesh[] meshes;

	[FormerlySerializedAs("meshIndex")]
	public int editorOnly_meshIndex;

	public JunkObjectBehavior()
		: base(PropPrototypeId.JunkObject)
	{
	}

	public void Disintegrate(InteractionMode interactionMode)
	{
		DisintegrateData item = new DisintegrateData
		{
			prop = new PropNetworkIdentifier(this)
		};
		PiperMain.p.game.inputActionManager.add(item);
	}

	public unsafe bool CanBeDisintegrated(InteractionMode interactionMode)
	{
		InventoryItemPrototypeId neededItem = propHandle.p->data.junk.neededItem;
		if (neededItem == InventoryItemPrototypeId.None)
		{
			return true;
		}
		return PiperMain.p.game.world.data.inventory.getCount(neededItem) > 0;
	}

	public unsafe InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
	{
		return propHandle.p->data.junk.neededItem;
	}

	public GameObject GetGameObject()
	{
		return base.gameObject;
	}

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		// The stored mesh index must lie within the meshes array.
		base.GetComponent<MeshFilter>().mesh = meshes[propHandle.p->data.junk.meshIndex];
	}
}
