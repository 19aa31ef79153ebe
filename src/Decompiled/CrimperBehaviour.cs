/*
 * Refundable slot-crafting prop that exposes its handle and game object so it can be moved.
 */
using UnityEngine;

public class CrimperBehaviour : SlotCrafterBehavior, IAmMovable
{
	public override bool IsRefundable => true;

	public CrimperBehaviour()
		: base(PropPrototypeId.Crimper)
	{
	}

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return base.gameObject;
	}
}
