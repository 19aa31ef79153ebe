using System;
using UnityEngine;

// Call GetPlacementPosition() during raycast preview to snap position appropriately

public class PlacementTargetProvider : MonoBehaviour
{
	// Prevent placement mistakes
	[Flags]
	public enum PlacementTypes
	{
		None = 0,
		Pipes = 1,
		Buildings = 2,
		Reactor = 4,
	}

	public PlacementTargetProvider.PlacementTypes AllowedPlacementTypes;

	void Awake()
	{
	}

	// Generate the final placement position based on raycast hit point
	public virtual Vector3 GetPlacementPosition(Vector3 hitPoint)
	{
		// Base behaviour: no snapping.
		return hitPoint;
	}

	// Generate the final placement forward vector based on raycast hit point
	public virtual Vector3 GetPlacementNormal(Vector3 hitPoint)
	{
		return hitPoint;
	}

	// Check if combination is allowed for placement
	public bool CanNeededBePlacedHere(PlacementTargetProvider.PlacementTypes needed)
	{
		// True if any needed bit is allowed, not all of them. Allowed Pipes with needed Pipes |
		// Reactor is true. Needed None is always false.
		return (this.AllowedPlacementTypes & needed) != PlacementTargetProvider.PlacementTypes.None;
	}
}
