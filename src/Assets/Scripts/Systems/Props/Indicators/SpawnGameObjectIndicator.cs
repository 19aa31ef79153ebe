/*
 * Instantiates upEdgePrefab when turned on and downEdgePrefab when turned off, at this object's
 * position with no rotation; skipped transitions and unset prefabs spawn nothing.
 */
using UnityEngine;

public class SpawnGameObjectIndicator : BaseIndicator {
    public GameObject upEdgePrefab;
    public GameObject downEdgePrefab;

    protected override void SetStateOn(bool skip = false) {
        if (skip)
            return;

        if (upEdgePrefab != null) {
            GameObject.Instantiate(upEdgePrefab, transform.position, Quaternion.identity);
        }
    }

    protected override void SetStateOff(bool skip = false) {
        if (skip)
            return;

        if (downEdgePrefab != null) {
            GameObject.Instantiate(downEdgePrefab, transform.position, Quaternion.identity);
        }
    }
}
