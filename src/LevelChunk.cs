/*
 * Tests whether world points fall inside the chunk's box collider, which serves as a volume only.
 */
using UnityEngine;


// An instance of a chunk of the world.
public class LevelChunk : MonoBehaviour {

    public BoxCollider chunkBounds;

    public string sourcePrefabPath;

    void Awake() {
        chunkBounds.enabled = false;
    }

    public bool ContainsPoint(Vector3 worldPoint) {
        if (chunkBounds == null) {
            return false;
        }

        // Working in the collider's local space makes the test honour its rotation and scale;
        // points exactly on a face count as inside.
        Vector3 localP = chunkBounds.transform.InverseTransformPoint(worldPoint) - chunkBounds.center;
        Vector3 h = chunkBounds.size * 0.5f;
        return Mathf.Abs(localP.x) <= h.x && Mathf.Abs(localP.y) <= h.y && Mathf.Abs(localP.z) <= h.z;
    }
}
