/*
 * Short crate rack collectable; after the base reset it places its parts into random slots chosen
 * from its sixteen slot transforms.
 */
using UnityEngine;

public class CrateRackShortBehaviour : MultiPartCollectable
{
	public Transform[] slotTransforms = new Transform[16];

	public CrateRackShortBehaviour()
		: base(PropPrototypeId.CrateRackShort)
	{
	}

	public override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		placePartsInRandomSlots(slotTransforms, 1, 7);
	}
}
