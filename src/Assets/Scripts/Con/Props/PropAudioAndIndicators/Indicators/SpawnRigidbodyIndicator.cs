/*
 * Spawns a prefab on each rising or falling state edge and gives it the velocity of a nearby
 * ancestor Rigidbody, so the spawned body moves with the object it came from.
 */
using UnityEngine;

public class SpawnRigidbodyIndicator : BaseIndicator {
    public GameObject upEdgePrefab;
    public GameObject downEdgePrefab;
    [SerializeField] private Rigidbody parentRigidbody;

    protected override void Initialize() {
        if (parentRigidbody != null) {
            return;
        } else {
            Transform goUpperBound = transform.parent;

            // Checks the parent and at most three further ancestors, stopping early at the
            // hierarchy root; a Rigidbody assigned in the inspector skips this search.
            for (int i = 0; i < 4 && goUpperBound != null; i++) {
                Rigidbody rb = goUpperBound.GetComponent<Rigidbody>();

                if (rb != null) {
                    parentRigidbody = rb;
                    break;
                } else {
                    goUpperBound = goUpperBound.parent;
                }
            }
        }
    }

    protected override void SetStateOn(bool skip = false) {
        // A skipped transition spawns nothing.
        if (skip)
            return;

        if (upEdgePrefab != null) {
            GameObject go = GameObject.Instantiate(upEdgePrefab, transform.position, Quaternion.identity);
            Rigidbody goRB = go.GetComponent<Rigidbody>();

            // With no ancestor Rigidbody found, the spawned object starts at rest.
            goRB.linearVelocity = parentRigidbody != null ? parentRigidbody.linearVelocity : Vector3.zero;
        }
    }

    protected override void SetStateOff(bool skip = false) {
        if (skip)
            return;

        if (downEdgePrefab != null) {
            GameObject go = GameObject.Instantiate(downEdgePrefab, transform.position, Quaternion.identity);
            Rigidbody goRB = go.GetComponent<Rigidbody>();

            goRB.linearVelocity = parentRigidbody != null ? parentRigidbody.linearVelocity : Vector3.zero;
        }
    }
}
