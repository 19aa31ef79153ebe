/*
 * A collectable blade unit that, on each reset, calls placePartsInRandomSlots with its eight slot
 * transforms and the arguments 2 and 6.
 */
using UnityEngine;

public class BladeUnitBehaviour : MultiPartCollectable
{
    public Transform[] slotTransforms = new Transform[8];

    public BladeUnitBehaviour() : base(PropPrototypeId.BladeUnit)
    {
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        placePartsInRandomSlots(slotTransforms, 2, 6);
    }
}
