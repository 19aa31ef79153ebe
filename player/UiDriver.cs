using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

// The input script's UI commands: `click NAME` and `screen`, over the trees of every live panel
// (PanelRenderer roots first, then UIDocument roots), walked in tree order through shown elements only.
public static class UiDriver
{
    // Clicks the first shown element with that name (or, failing that, whose text is that), as a mouse
    // click would: a MouseUpEvent, then a ClickEvent, which a Button turns into `clicked`.
    public static void Click(string name)
    {
        VisualElement target = null;
        foreach (VisualElement e in Shown())
            if (e.name == name) { target = e; break; }
        if (target == null)
            foreach (VisualElement e in Shown())
                if ((e as TextElement)?.text == name || (e as Toggle)?.text == name) { target = e; break; }
        if (target == null) { Console.WriteLine("click " + name + ": no shown UI element of that name"); return; }
        if (!target.enabledInHierarchy) { Console.WriteLine("click " + name + ": element is disabled"); return; }
        try
        {
            target.SendEvent(MouseUpEvent.GetPooled());
            target.SendEvent(ClickEvent.GetPooled());
        }
        catch (Exception e) { Debug.LogException(e); }
    }

    public static void PrintScreen()
    {
        Console.WriteLine("--- screen, frame " + Time.frameCount + " ---");
        foreach (VisualElement e in Shown())
        {
            string line = Describe(e);
            if (!string.IsNullOrWhiteSpace(line)) Console.WriteLine(line.Replace("\r", "").Replace('\n', ' '));
        }
    }

    static string Describe(VisualElement e)
    {
        switch (e)
        {
            case Toggle t: return (t.value ? "[x] " : "[ ] ") + t.text;
            case TextElement t: return t.text;
            case DropdownField d: return "[" + d.value + " v]";
            case Slider s: return "[" + s.value.ToString("0.##") + " in " + s.lowValue + ".." + s.highValue + "]";
            case IntegerField i: return "[" + i.value + "]";
            case TextField f: return "[" + f.value + "]";
            default: return null;
        }
    }

    static IEnumerable<VisualElement> Shown()
    {
        List<IPanel> panels = new List<IPanel>();
        foreach (PanelRenderer r in UnityEngine.Object.FindObjectsByType<PanelRenderer>(FindObjectsSortMode.None))
            if (r.isActiveAndEnabled && r.rootVisualElement?.panel != null && !panels.Contains(r.rootVisualElement.panel))
                panels.Add(r.rootVisualElement.panel);
        foreach (UIDocument d in UnityEngine.Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None))
            if (d.isActiveAndEnabled && d.rootVisualElement.panel != null && !panels.Contains(d.rootVisualElement.panel))
                panels.Add(d.rootVisualElement.panel);
        List<VisualElement> shown = new List<VisualElement>();
        foreach (IPanel p in panels) Collect(p.visualTree, shown);
        return shown;
    }

    static void Collect(VisualElement e, List<VisualElement> into)
    {
        if (e.style.display == DisplayStyle.None || !e.visible) return;
        into.Add(e);
        for (int i = 0; i < e.childCount; i++) Collect(e[i], into);
    }
}
