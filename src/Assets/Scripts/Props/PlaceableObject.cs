/*
 * Components that mark placeable scene objects by name and placement type; the pipe midpoint
 * variant stores its two connection point ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaceableObject : MonoBehaviour
{
    public string placeableName = "default object";
    public PlacementTargetProvider.PlacementTypes placedOn;

	private List<PlaceableObject> currentlyCollidingWith;
    public bool isPlaced = false;
}

public class PlaceableNodeBody : PlaceableObject
{

}

public class PlaceablePipeMidpoint : PlaceableNodeBody
{
    public ConnectionPointBody start;
    public ConnectionPointBody end;
        
    public Collider[] GetColliding()
    {
        var col = GetComponent<SphereCollider>();
        // OverlapSphere needs a world position, so the collider's local center is transformed
        // first.
        return Physics.OverlapSphere(col.transform.TransformPoint(col.center), col.radius);
    }
}
