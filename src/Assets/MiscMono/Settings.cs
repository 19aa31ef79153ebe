/*
 * Holds the player's persistent preferences and identity, and stores them as a flat JSON object in
 * settings.json under the profile folder. The constructor fills in defaults first. load() then
 * overwrites each field only when its key reads back cleanly, and ends by calling save(). That
 * call rewrites the file with the full current set, so missing or bad keys are replaced by their
 * defaults on disk. Enums are stored as their integer values and turned back into enums through
 * ToEnum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Topten.JsonKit;
using UnityEngine;

public class Settings
{
    public NetUid playerId;
    public string playerName;
    public string lastServerAddress;
    public bool disableSteam;
    public bool debugHudPanelOpen;              // open in the editor, closed otherwise by default

    public bool vsyncEnabled;                 // true (on) by default
    public float masterVolume;                // 100 (%) by default
    public float musicVolume;                 // 100 (%) by default
    public float moveSpeed;                   // 9 m/s by default
    public float mouseSensitivity;            // 2 by default (multiplier on the engine's sensitivity)
    public float fieldOfView;                 // 60 by default
    public float ambientBrightness;           // 0.3 (30%) by default
    public bool limitFramerate;               // false (off) by default
    public int targetFramerate;               // 60 by default (only applied when limitFramerate is on)
    public bool crouchToggleMode;             // false (hold) by default
    public HudFontSize hudFontSize;
    public HudAspect hudAspect;
    public string hudSkin;                    // "" (no custom skin) by default

    private static string settingsFilePath
    {
        get
        {
            return Path.Join(Constants.profileFolder, "settings.json");
        }
    }

    public Settings()
    {
        // A new random id is made for every instance, so it only lasts across runs once save() has
        // written it and load() reads it back.
        playerId = new NetUid(Guid.NewGuid());
        playerName = null;
        lastServerAddress = "localhost";
        disableSteam = false;
        debugHudPanelOpen = Application.isEditor;
        vsyncEnabled = true;
        masterVolume = 1f;
        musicVolume = 1f;
        moveSpeed = 9;
        mouseSensitivity = 2;
        fieldOfView = 60;
        ambientBrightness = 0.3f;
        limitFramerate = false;
        targetFramerate = 60;
        crouchToggleMode = false;
        // The default font size depends on the screen at construction time: a 768-pixel-high
        // screen gets Normal, a 1080-pixel one gets Large.
        hudFontSize = Screen.height < 900 ? HudFontSize.Normal : HudFontSize.Large;
        hudAspect = HudAspect.Auto;
        hudSkin = "";
    }

    /// <summary>
    /// Converts any numeric JSON value to int and rejects numbers that name no member of T. For
    /// example, a stored 7 for a five-member enum throws, and the caller's catch keeps the default.
    /// </summary>
    private static T ToEnum<T>(object value) where T : struct, Enum
    {
        int n = Convert.ToInt32(value);
        if (!Enum.IsDefined(typeof(T), n))
        {
            throw new ArgumentOutOfRangeException(nameof(value));
        }
        return (T)(object)n;
    }

    public void load()
    {
        // Starts empty so that, if the file is missing or unreadable, every lookup below throws
        // KeyNotFoundException and each field keeps its constructor default.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        try
        {
            dict = Json.Parse<Dictionary<string, object>>(File.ReadAllText(settingsFilePath), JsonOptions.None);
        }
        catch { }
        // Each field sits in its own try so that one missing key or wrong type leaves only that
        // field at its default. The rest still load.
        try
        {
            playerId = new NetUid((string)dict["playerId"]);
        }
        catch { }
        try
        {
            playerName = (string)dict["playerName"];
        }
        catch { }
        try
        {
            lastServerAddress = (string)dict["lastServerAddress"];
        }
        catch { }
        try
        {
            disableSteam = (bool)dict["disableSteam"];
        }
        catch { }
        try
        {
            debugHudPanelOpen = (bool)dict["debugHudPanelOpen"];
        }
        catch { }
        try
        {
            vsyncEnabled = (bool)dict["vsyncEnabled"];
        }
        catch { }
        // Numbers go through Convert.ToSingle rather than a cast because unboxing with (float)
        // throws unless the boxed value is exactly a float. Convert accepts whatever numeric type
        // the parser produced.
        try
        {
            masterVolume = Convert.ToSingle(dict["masterVolume"]);
        }
        catch { }
        try
        {
            musicVolume = Convert.ToSingle(dict["musicVolume"]);
        }
        catch { }
        try
        {
            moveSpeed = Convert.ToSingle(dict["moveSpeed"]);
        }
        catch { }
        try
        {
            mouseSensitivity = Convert.ToSingle(dict["mouseSensitivity"]);
        }
        catch { }
        try
        {
            fieldOfView = Convert.ToSingle(dict["fieldOfView"]);
        }
        catch { }
        try
        {
            ambientBrightness = Convert.ToSingle(dict["ambientBrightness"]);
        }
        catch { }
        try
        {
            limitFramerate = (bool)dict["limitFramerate"];
        }
        catch { }
        try
        {
            targetFramerate = Convert.ToInt32(dict["targetFramerate"]);
        }
        catch { }
        try
        {
            crouchToggleMode = (bool)dict["crouchToggleMode"];
        }
        catch { }
        try
        {
            hudFontSize = ToEnum<HudFontSize>(dict["hudFontSize"]);
        }
        catch { }
        try
        {
            hudAspect = ToEnum<HudAspect>(dict["hudAspect"]);
        }
        catch { }
        try
        {
            // A stored JSON null becomes an empty string, which means no custom skin.
            hudSkin = (string)dict["hudSkin"] ?? "";
        }
        catch { }

        // Writing back straight away turns a partial or invalid file into a complete one with the
        // values now in effect. Any IO exception from save() reaches the caller of load().
        save();
    }

    public void save()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["playerId"] = playerId.ToString();
        dict["playerName"] = playerName;
        dict["lastServerAddress"] = lastServerAddress;
        dict["disableSteam"] = disableSteam;
        dict["debugHudPanelOpen"] = debugHudPanelOpen;
        dict["vsyncEnabled"] = vsyncEnabled;
        dict["masterVolume"] = masterVolume;
        dict["musicVolume"] = musicVolume;
        dict["moveSpeed"] = moveSpeed;
        dict["mouseSensitivity"] = mouseSensitivity;
        dict["fieldOfView"] = fieldOfView;
        dict["ambientBrightness"] = ambientBrightness;
        dict["limitFramerate"] = limitFramerate;
        dict["targetFramerate"] = targetFramerate;
        dict["crouchToggleMode"] = crouchToggleMode;
        // Enums are written as ints, the form ToEnum expects when the file is read.
        dict["hudFontSize"] = (int)hudFontSize;
        dict["hudAspect"] = (int)hudAspect;
        dict["hudSkin"] = hudSkin;

        // The profile folder is created first so the write works on a first run; this write has no
        // try/catch.
        Directory.CreateDirectory(Constants.profileFolder);
        File.WriteAllText(settingsFilePath, Json.Format(dict, JsonOptions.None));
    }
}
