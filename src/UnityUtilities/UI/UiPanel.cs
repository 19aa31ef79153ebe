using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

// A UI panel whose theme can be swapped between the skins registered for its surface.
public class UiPanel
{
    public UiSkin skin { get; private set; }
    public readonly VisualElement content;
    private VisualElement panelRoot;
    private readonly List<StyleSheet> sheets = new List<StyleSheet>();

    public event Action Attached;

    private UiPanel(string name)
    {
        // Ignore keeps this full-screen container from catching pointer events, while its children
        // can still receive them.
        content = new VisualElement { name = name, pickingMode = PickingMode.Ignore };
        // Pinned to all four edges, so it fills the panel root.
        content.style.position = Position.Absolute;
        content.style.left = 0;
        content.style.top = 0;
        content.style.right = 0;
        content.style.bottom = 0;
    }

    public static UiPanel Create(Transform parent, string name, PanelSettings settings, int sortingOrder)
    {
        UiPanel panel = new UiPanel(name);
        GameObject panelObject = new GameObject(name);
        // Stays inactive until the PanelRenderer is configured: an active renderer with no settings emits a
        // UI Toolkit error when it wakes.
        panelObject.SetActive(false);
        panelObject.transform.SetParent(parent, false);
        PanelRenderer panelRenderer = panelObject.AddComponent<PanelRenderer>();
        panelRenderer.panelSettings = settings;
        panelRenderer.sortingOrder = sortingOrder;
        // Registered while the object is still inactive, so the reload raised on activation
        // reaches OnUiReload.
        panelRenderer.RegisterUIReloadCallback(panel.OnUiReload);
        panelObject.SetActive(true);
        return panel;
    }

    public void SetSkin(UiSkin newSkin)
    {
        skin = newSkin;
        // newSkin and its sheets array must both be non-null, or this throws.
        SetStyleSheets(newSkin.sheets);
    }

    // Replaces this panel's theme with an explicit set of style sheets, whether or not a UiSkin asset supplies
    // them.
    public void SetStyleSheets(params StyleSheet[] newSheets)
    {
        sheets.Clear();
        foreach (StyleSheet sheet in newSheets)
        {
            if (sheet != null)
            {
                sheets.Add(sheet);
            }
        }
        // Before the first reload there is no root yet, so the sheets are only stored and get
        // applied in OnUiReload.
        ApplyStyleSheets();
    }

    // Fired when the renderer's panel has been (re)created. Its root element is what the theme attaches to.
    private void OnUiReload(PanelRenderer renderer, VisualElement root, int version)
    {
        panelRoot = root;
        // The root is cleared, styled, then given content, so a reload never leaves stale children
        // or sheets behind.
        root.Clear();
        ApplyStyleSheets();
        root.Add(content);
        // Fires on every reload, not only the first.
        Attached?.Invoke();
    }

    // Rebuilt from scratch rather than mutated in place, so the root holds exactly the current sheets.
    private void ApplyStyleSheets()
    {
        if (panelRoot == null)
        {
            return;
        }
        panelRoot.styleSheets.Clear();
        foreach (StyleSheet sheet in sheets)
        {
            panelRoot.styleSheets.Add(sheet);
        }
    }
}
