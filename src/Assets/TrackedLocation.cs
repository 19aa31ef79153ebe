/*
 * Marks a named box region: Setup copies the BoxCollider's world bounds and then destroys the
 * collider.
 */
using UnityEngine;

public class TrackedLocation : MonoBehaviour
{
    public string locationName = "Unnamed Location";
    public Bounds locationBounds;
    public bool isSubLocation;

    public void Setup()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        locationBounds = box.bounds;
        Destroy(box);
    }
}
