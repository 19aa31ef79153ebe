/*
 * Finds each frame which TrackedLocation volumes contain the player and sends names to the HUD
 * when they change. Setup must run before Update, because it gathers the locations and has each
 * one turn its collider into bounds. The main location persists after the player leaves every main
 * volume. A sub location resets to none, but that change sends nothing to the HUD.
 */
using UnityEngine;

public class LocationChangeTracker : MonoBehaviour
{
	private TrackedLocation[] locations;
	
	private TrackedLocation currentMainLocation;
	private TrackedLocation currentSubLocation;

	public void Setup()
	{
		locations = FindObjectsByType<TrackedLocation>(FindObjectsSortMode.None);
		foreach (var loc in locations)
		{
			loc.Setup();
		}
	}

	public void ForceShowCurrentLocation()
	{
		// Shows an empty name if no main location has been entered yet.
		PiperMain.p.game.hud.SetLocation(currentMainLocation != null ? currentMainLocation.locationName : "");
		if (currentSubLocation != null)
		{
			PiperMain.p.game.hud.SetSubLocation(currentSubLocation.locationName);
		}
	}

	void Update()
	{
		var playerPosition = PiperMain.p.game.playerObject.transform.position;
		
		// Starts from the current main location, so leaving every main volume keeps the last name
		// shown.
		var newMainLocation = currentMainLocation;
		TrackedLocation? newSubLocation = null;
		// When several volumes of one kind contain the player, the last in array order wins, and
		// that order is unsorted.
		foreach (var loc in locations)
		{
			if (loc.locationBounds.Contains(playerPosition))
			{
				if (loc.isSubLocation)
				{
					newSubLocation = loc;
				}
				else
				{
					newMainLocation = loc;
				}
			}
		}

		if (newMainLocation != currentMainLocation)
		{
			currentMainLocation = newMainLocation;
			PiperMain.p.game.hud.SetLocation(currentMainLocation != null ? currentMainLocation.locationName : "");
		}
		
		if (newSubLocation != currentSubLocation)
		{
			currentSubLocation = newSubLocation;
			// Only entering a sub location updates the HUD; leaving one just clears the tracked
			// value.
			if (newSubLocation != null)
			{
				PiperMain.p.game.hud.SetSubLocation(currentSubLocation != null ? currentSubLocation.locationName : "");
			}
		}
	}
}
