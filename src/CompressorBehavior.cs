/*
 * Movable, refundable crafter behaviour for the compressor prop that exposes its handle and game
 * object through IAmMovable.
 */
using UnityEngine;

public class CompressorBehavior : SlotCrafterBehavior, IAmMovable
{
	public override bool IsRefundable => true;

	public CompressorBehavior()
		: base(PropPrototypeId.Compressor)
	{
	}

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
