/*
 * Base behaviour for props the player takes into inventory by interacting. The verb text, the
 * enabled state and IsInteractable all depend on ErrorMessage, which fails while the prop's
 * required research is still locked. Interact checks the lock again and then queues a collect
 * input action for the prop instead of changing the inventory itself. Subclasses can override the
 * empty visual hooks, the zero interaction time and the crosshair style.
 */
using UnityEngine;

public class CollectableItemBehavior : PropBehaviour, IInteractable
{
	/// <summary>
	/// These serialized fields are edit-time values; the runtime methods read the item and the
	/// research requirement from the prop's collectable data.
	/// </summary>
	[UnityEngine.Serialization.FormerlySerializedAs("givenItem")]
	public InventoryItemPrototypeId editorOnly_givenItem = InventoryItemPrototypeId.GreenSlate;
	[UnityEngine.Serialization.FormerlySerializedAs("amount")]
	public int editorOnly_amount = 1;
	public ResearchId editorOnly_requiredResearch = ResearchId.Base;

	public CollectableItemBehavior(PropPrototypeId propPrototypeId)
		: base(propPrototypeId)
	{
	}

	public virtual float interactionTime()
	{
		return 0.0f;
	}

	public unsafe virtual void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		text = "Take " + InventoryItemPrototypes.instance[propHandle.p->data.collectable.givenItem].name;
		string error = ErrorMessage();
		// An empty string means no error and enables the verb; any other text disables it and is
		// passed out as the reason.
		actionEnabled = (error == "");
		errorMessage = error;
	}

	public unsafe string ErrorMessage()
	{
		if (!PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.collectable.requiredId))
		{
			return $"Requires research {propHandle.p->data.collectable.requiredId}";
		}
		return "";
	}

	public unsafe void Interact(InteractionMode interactionMode)
	{
		if (PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.collectable.requiredId))
		{
			PiperMain.p.game.inputActionManager.add(new CollectCollectableData
			{
				prop = new PropNetworkIdentifier(this)
			});
		}
	}

	public bool IsInteractable(InteractionMode interactionMode)
	{
		return ErrorMessage() == "";
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public virtual void StartVisuals()
	{
	}

	public virtual void EndVisuals()
	{
	}

	public virtual void UpdateVisuals()
	{
	}

	public virtual void ResetVisuals()
	{
	}

	public virtual bool IsBeingInteractedWith()
	{
		return false;
	}

	public virtual CrosshairStyle GetCrosshairStyle()
	{
		return CrosshairStyle.Collecting;
	}
}
