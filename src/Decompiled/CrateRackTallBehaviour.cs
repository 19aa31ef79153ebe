/*
 * Tall crate rack collectable; after the base reset it places its parts into random slots chosen
 * from its twenty-four slot transforms.
 */
using UnityEngine;

public class CrateRackTallBehaviour : MultiPartCollectable
{
	public Transform[] slotTransforms = new Transform[24];

	public CrateRackTallBehaviour()
		: base(PropPrototypeId.CrateRackTall)
	{
	}

	public override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		placePartsInRandomSlots(slotTransforms, 1, 7);
	}
}
