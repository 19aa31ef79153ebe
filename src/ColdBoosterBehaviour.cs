/*
 * Movable, refundable behaviour for the cold booster prop that exposes its handle and game object
 * through IAmMovable.
 */
using UnityEngine;

public class ColdBoosterBehaviour : PropBehaviour, IAmMovable
{
	public ColdBoosterBehaviour()
		: base(PropPrototypeId.ColdBooster)
	{
	}

	public override bool IsRefundable => true;

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
