/*
 * Drives an unpacker platform's visuals: each frame the activation core is shown only while
 * upgrade 3 is set, and every visual reset allows the upgrade-add part to be visible.
 */
using UnityEngine;

public class UnpackerPlatformBehaviour : PropBehaviour
{
    public GameObject activationCore;
    public UnpackerPlatformBehaviour() : base(PropPrototypeId.UnpackerPlatform)
    {
    }
    public override unsafe void Update()
    {
        base.Update();
        activationCore.SetActive(propHandle.p->getUpgraded(3));
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        GetComponentInChildren<UpgradeAddPart>(true).SetAllowVisibility(true);
    }
}
