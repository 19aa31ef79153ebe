/*
 * Shows every listed SpriteRenderer when turned on and hides them when turned off, then calls the
 * base with skip forced to false.
 */
using UnityEngine;

public class SpriteEnablerIndicator : BaseIndicator {

    public SpriteRenderer[] renderers;

    protected override void SetStateOn(bool skip = false) {
        foreach (SpriteRenderer r in renderers) {
            r.enabled = true;
        }

        base.SetStateOn(false);
    }

    protected override void SetStateOff(bool skip = false) {
        foreach (SpriteRenderer r in renderers) {
            r.enabled = false;
        }

        base.SetStateOff(false);
    }
}
