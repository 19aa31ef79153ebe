/*
 * Slot crafter for the Keysmith prototype that is refundable and exposes its handle and game
 * object to movers.
 */
using UnityEngine;

public class KeysmithBehavior : SlotCrafterBehavior, IAmMovable
{
	public override bool IsRefundable => true;

	public KeysmithBehavior()
		: base(PropPrototypeId.Keysmith)
	{
	}

	PropHandle IAmMovable.GetHandle()
	{
		return propHandle;
	}

	GameObject IAmMovable.GetGameObject()
	{
		return base.gameObject;
	}
}
