/*
 * Passes on and off changes straight to the base indicator, with skip forced to false.
 */
using UnityEngine;

public class SoundLoopWhileIndicator: BaseIndicator {
    protected override void SetStateOn(bool skip = false) {
        base.SetStateOn(false);
    }

    protected override void SetStateOff(bool skip = false) {
        base.SetStateOff(false);
    }
}
