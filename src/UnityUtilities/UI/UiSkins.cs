using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

// Which theme each registered UI surface is showing, across swaps and reloads. Surfaces are registered as
// their UiPanels come up; themes are loaded from Resources.
public static class UiSkins
{
    private static readonly Dictionary<UiSurface, UiPanel> panels = new Dictionary<UiSurface, UiPanel>();
    private static readonly Dictionary<UiSurface, UiSkin> chosen = new Dictionary<UiSurface, UiSkin>();
    private static readonly Dictionary<UiSurface, UiSkin> defaults = new Dictionary<UiSurface, UiSkin>();

    public static event Action<UiSurface, UiSkin> Changed;

    // Convention: each surface has one theme named after it (the surface name plus "Default"), which
    // LoadDefault returns. Themes beyond that are named by their own variant and fetched directly with Load.
    public static UiSkin Load(UiSurface surface, string variant)
    {
        // The surface name is followed directly by the variant, with no separator.
        UiSkin skin = Resources.Load<UiSkin>("UiSkins/" + surface + variant);
        if (skin == null)
        {
            Debug.LogError("Missing skin Resources/UiSkins/" + surface + variant);
        }
        // When the asset is missing, this returns null after logging.
        return skin;
    }

    // The default theme Register applies to a surface.
    public static UiSkin LoadDefault(UiSurface surface) => Load(surface, "Default");

    // The theme a surface is meant to own now, if the player has changed it and it hasn't been reset.
    public static UiSkin Chosen(UiSurface surface) => chosen.TryGetValue(surface, out UiSkin skin) ? skin : null;

    public static void Register(UiSurface surface, UiPanel panel)
    {
        UiSkin defaultSkin = LoadDefault(surface);
        // Registering the same surface again replaces its earlier panel.
        panels[surface] = panel;
        defaults[surface] = defaultSkin;
        // A skin chosen before the surface was registered takes precedence over the default.
        panel.SetSkin(chosen.TryGetValue(surface, out UiSkin skin) ? skin : defaultSkin);
    }

    public static void SetSkin(UiSurface surface, UiSkin skin)
    {
        // Stored even with no panel registered, so Register applies it later.
        chosen[surface] = skin;
        if (panels.TryGetValue(surface, out UiPanel panel))
        {
            panel.SetSkin(skin);
        }
        Changed?.Invoke(surface, skin);
    }

    public static void ResetSkin(UiSurface surface)
    {
        chosen.Remove(surface);
        // An unregistered surface only loses its choice; no panel changes and Changed is not
        // raised.
        if (!defaults.TryGetValue(surface, out UiSkin defaultSkin))
        {
            return;
        }
        if (panels.TryGetValue(surface, out UiPanel panel))
        {
            panel.SetSkin(defaultSkin);
        }
        Changed?.Invoke(surface, defaultSkin);
    }

    /// <summary>
    /// Null until the surface is registered, or if its default skin failed to load.
    /// </summary>
    public static UiSkin Current(UiSurface surface) => panels.TryGetValue(surface, out UiPanel panel) ? panel.skin : null;
}
