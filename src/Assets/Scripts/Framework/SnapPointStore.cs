using System;
using System.Collections.Generic;
using System.IO;
using Topten.JsonKit;
using UnityEngine;

// Saves and loads the snap point sets to a file in the profile folder.
public static class SnapPointStore
{
	// whether load() read the file this session. save() refuses to run before that, so a
	// session that dies early, while the sets are still empty, cannot wipe the file.
	static bool loaded = false;

	static string filePath => Path.Join(Constants.profileFolder, "snappoints.json");

	public static void ResetForNewGame()
	{
		// Blocks Save until Load runs again for the new game.
		loaded = false;
	}

	public static void Save()
	{
		if (!loaded)
		{
			Debug.LogWarning("SnapPointStore: save skipped, sets were never loaded this session");
			return;
		}
		var sets = new List<object>();
		foreach (var set in SnapPointSet.all)
		{
			var data = set.data;
			sets.Add(new Dictionary<string, object>
			{
				["origin"] = ToList(data.origin),
				["normal"] = ToList(data.normal),
				["axisU"] = ToList(data.axisU),
				["axisV"] = ToList(data.axisV),
				["width"] = data.width,
				["height"] = data.height,
				["spacing"] = data.spacing,
				["shifted"] = data.shifted,
			});
		}
		try
		{
			Directory.CreateDirectory(Constants.profileFolder);
			// write to a temp file and swap it in, so a crash mid-write cannot
			// leave a half-written file behind
			string tempPath = filePath + ".tmp";
			File.WriteAllText(tempPath, Json.Format(new Dictionary<string, object>
			{
				["sets"] = sets,
			}));
			// File.Move throws if the destination exists, so the old file is deleted first.
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
			File.Move(tempPath, filePath);
			Debug.Log($"SnapPointStore: saved {sets.Count} sets to {filePath}");
		}
		catch (Exception e)
		{
			Debug.LogError("SnapPointStore: could not save snap points: " + e.Message);
		}
	}

	// load() replaces SnapPointSet.all outright.
	public static void Load()
	{
		SnapPointSet.DestroyAll();
		// Cleared before the read, so if the file cannot be read, Save stays blocked and the file
		// on disk is kept.
		loaded = false;
		if (!File.Exists(filePath))
		{
			// A missing file counts as loaded, so the first Save can create it.
			loaded = true;
			Debug.Log("SnapPointStore: no snap point file to load");
			return;
		}
		try
		{
			string jsonText = File.ReadAllText(filePath);
			// Set as soon as the text is read, so a later parse error still lets Save run.
			loaded = true;
			var root = Json.Parse<Dictionary<string, object>>(jsonText);
			var sets = (List<object>)root["sets"];
			int loadedCount = 0;
			foreach (object rawSet in sets)
			{
				// Each set has its own try, so a malformed entry skips only that set.
				try
				{
					var set = (IDictionary<string, object>)rawSet;
					var data = new SnapPointSetData
					{
						origin = ToVector((List<object>)set["origin"]),
						normal = ToVector((List<object>)set["normal"]),
						axisU = ToVector((List<object>)set["axisU"]),
						axisV = ToVector((List<object>)set["axisV"]),
						width = Convert.ToSingle(set["width"]),
						height = Convert.ToSingle(set["height"]),
						spacing = Convert.ToSingle(set["spacing"]),
						shifted = set.TryGetValue("shifted", out object shiftedValue) && (bool)shiftedValue,
					};
					SnapPointSet snapSet;
					// Zero or negative spacing is rejected before TryCreate is called.
					if (data.spacing <= 0f || !SnapPointSet.TryCreate(data, out snapSet))
					{
						Debug.LogWarning("SnapPointStore: skipped an invalid snap point set");
						continue;
					}
					loadedCount++;
				}
				catch (Exception e)
				{
					Debug.LogWarning("SnapPointStore: skipped a malformed snap point set: " + e.Message);
				}
			}
			Debug.Log($"SnapPointStore: loaded {loadedCount} of {sets.Count} sets from {filePath}");
		}
		catch (Exception e)
		{
			Debug.LogWarning("SnapPointStore: could not read snap points: " + e.Message);
		}
	}

	static List<object> ToList(Vector3 v)
	{
		// Order x, y, z must match ToVector.
		return new List<object> { v.x, v.y, v.z };
	}

	static Vector3 ToVector(List<object> l)
	{
		// A list with fewer than three entries throws, and the per-set catch in Load handles it.
		return new Vector3(Convert.ToSingle(l[0]), Convert.ToSingle(l[1]), Convert.ToSingle(l[2]));
	}
}
