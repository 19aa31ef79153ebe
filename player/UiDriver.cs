using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

// The input script's UI commands: `click NAME`, `set TARGET VALUE` and `screen`, over the trees of every live panel
// (PanelRenderer roots first, then UIDocument roots), walked in tree order through shown elements only.
public static class UiDriver
{
    // Clicks the first shown element with that name (or, failing that, whose text is that, or that has that USS class),
    // as a mouse click would: it takes the focus, then a MouseUpEvent, then a ClickEvent, which a Button turns into `clicked`.
    public static void Click(string name)
    {
        VisualElement target = Find(name, Shown());
        if (target == null) { Console.WriteLine("click " + name + ": no shown UI element of that name"); return; }
        if (!target.enabledInHierarchy) { Console.WriteLine("click " + name + ": element is disabled"); return; }
        try
        {
            target.Focus();
            target.SendEvent(MouseUpEvent.GetPooled());
            target.SendEvent(ClickEvent.GetPooled());
        }
        catch (Exception e) { Debug.LogException(e); }
    }

    // Moves a Slider, picks a DropdownField entry, ticks a Toggle or enters an IntegerField's number as a drag, a pick, a
    // click or typing would, through its value and so its ChangeEvent. TARGET (the longest leading words that find one) is
    // found as `click` finds an element; the control is that element or, for a label, the first control after it.
    public static void Set(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        List<VisualElement> shown = Shown();
        // The target is the longest run of leading words that finds an element, and the rest is
        // the value, so the value always gets at least one word. A line of one word finds nothing.
        for (int i = w.Length - 1; i >= 1; i--)
        {
            VisualElement found = Find(string.Join(" ", w, 0, i), shown);
            if (found == null) continue;
            string value = string.Join(" ", w, i, w.Length - i);
            // The search starts at the found element itself, so a found control is its own
            // control. For a label it is the next control in tree order, which can lie in a later
            // panel.
            int at = shown.FindIndex(shown.IndexOf(found), e => e is Slider || e is DropdownField || e is Toggle || e is IntegerField);
            VisualElement control = at < 0 ? null : shown[at];
            if (control == null || !control.enabledInHierarchy) { Console.WriteLine("set " + line + ": no enabled control there"); return; }
            if (control is DropdownField d && !d.choices.Contains(value)) { Console.WriteLine("set " + line + ": no such choice in " + string.Join(", ", d.choices)); return; }
            // Parsing happens outside the try below, so a value that doesn't parse throws from Set
            // instead of being logged.
            float number = control is Slider ? float.Parse(value, System.Globalization.CultureInfo.InvariantCulture) : 0f;
            bool tick = control is Toggle && bool.Parse(value);
            int whole = control is IntegerField ? int.Parse(value, System.Globalization.CultureInfo.InvariantCulture) : 0;
            try
            {
                if (control is Slider s) s.value = number;
                else if (control is Toggle t) t.value = tick;
                else if (control is IntegerField n) n.value = whole;
                else ((DropdownField)control).value = value;
            }
            catch (Exception e) { Debug.LogException(e); }
            return;
        }
        Console.WriteLine("set " + line + ": no shown UI element of that name");
    }

    /// <summary>
    /// Each test runs over all shown elements before the next one starts. So a name match anywhere
    /// beats an earlier text match, and a text match beats a class.
    /// </summary>
    static VisualElement Find(string name, List<VisualElement> shown)
        => shown.Find(e => e.name == name) ?? shown.Find(e => (e as TextElement)?.text == name || (e as Toggle)?.text == name)
            ?? shown.Find(e => e.ClassListContains(name));

    public static void PrintScreen()
    {
        Console.WriteLine("--- screen, frame " + Time.frameCount + " ---");
        foreach (VisualElement e in Shown())
        {
            string line = Describe(e);
            // Line breaks in a text are flattened so each element prints as one line.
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

    static List<VisualElement> Shown()
    {
        List<IPanel> panels = new List<IPanel>();
        // Several roots can share a panel, and each panel is walked only once.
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
        // A hidden element hides its whole subtree, so nothing under it is found or printed.
        if (e.resolvedStyle.display == DisplayStyle.None || !e.visible) return;
        into.Add(e);
        for (int i = 0; i < e.childCount; i++) Collect(e[i], into);
    }
}
