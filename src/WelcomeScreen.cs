/*
 * Builds a personnel file screen from the CrewMembers.OzzyMandiaz record: a left column of
 * identity and personal fields and a right column with five tab panels, all created once in
 * BuildScreen. Only one tab panel is displayed at a time. ShowTab toggles display styles and
 * refreshes the tab name and counter labels, and each left click advances to the next tab,
 * wrapping back to the first. Empty values and empty lists are skipped rather than shown as blank
 * rows.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Personnel file screen with tabbed navigation.
/// Tab 0 is shown first; left click rotates through the tabs.
/// </summary>
public class WelcomeScreen : ScreenController
{
    VisualElement[] tabPanels;
    Label tabNameLabel;
    Label tabNavLabel;

    /// <summary>
    /// The order and count of these names drive the tabs: the array size, the counter text and the
    /// wrap in BasicInteraction all use its length. BuildRightPanel fills indices 0 to 4 by hand,
    /// so a new name needs a matching panel assignment.
    /// </summary>
    static readonly string[] TabNames = { "Mission", "Service Record", "Personal", "Medical", "Commendations" };

    // Fixed mugshot palette (hardware colors — green on near-black).
    static readonly Color MugshotInk   = new Color(0.678f, 1f, 0f);              // #ADFF00
    static readonly Color MugshotPaper = new Color(0.003921569f, 0.039215688f, 0.003921569f); // #010A01

    int currentTab = 0;

    protected override void BuildScreen(string screenName = "")
    {
        // The screenName argument is ignored, and the base is always built with "personnel.file".
        base.BuildScreen("personnel.file");
        leftClickEnabled = true;
        UpdateTabVerb();

        // This relies on the base layout containing an element named "content", and both columns
        // are added into it.
        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("personnel-file");

        BuildLeftPanel(content);
        BuildRightPanel(content);
        // This must run after both panels exist, because it reads tabPanels and the two nav
        // labels.
        ShowTab(0);
    }

    // ------------------------------------------------------------------ LEFT

    void BuildLeftPanel(VisualElement content)
    {
        var left = new VisualElement();
        left.AddToClassList("personnel-left");
        content.Add(left);

        // Restarting the row striping here means the first shown field is never the alternate
        // shade.
        _fieldIndex = 0;

        var o = CrewMembers.OzzyMandiaz;

        AddSectionHeader(left, "Identity");
        AddField(left, "Name", o.fullName);
        AddField(left, "Rank", o.rank);
        AddField(left, "Role", o.role);
        AddField(left, "Svc. No.", o.serviceNumber);
        AddField(left, "Clearance", o.securityClearance);

        AddSectionHeader(left, "Personal");
        AddField(left, "D.O.B.", o.dateOfBirth);
        AddField(left, "Home", o.homeColony);
        AddField(left, "Blood type", o.bloodType);
        // The appended unit makes these strings non-empty, so the Height and Weight rows always
        // appear, unlike the other fields.
        AddField(left, "Height", o.heightCm + " cm");
        AddField(left, "Weight", o.weightKg + " kg");
        AddField(left, "Em. contact", o.emergencyContact);
    }

    // --------------------------------------------------------------- RIGHT

    void BuildRightPanel(VisualElement content)
    {
        var right = new VisualElement();
        right.AddToClassList("personnel-right");
        content.Add(right);

        var nav = new VisualElement();
        nav.AddToClassList("personnel-tab-nav");
        right.Add(nav);

        tabNameLabel = new Label();
        tabNameLabel.AddToClassList("personnel-tab-name");
        nav.Add(tabNameLabel);

        tabNavLabel = new Label();
        tabNavLabel.AddToClassList("personnel-tab-counter");
        nav.Add(tabNavLabel);

        // The array is sized from TabNames, so ShowTab's loop covers exactly one panel per name.
        tabPanels = new VisualElement[TabNames.Length];
        tabPanels[0] = BuildReasonsPanel();
        tabPanels[1] = BuildServiceRecordPanel();
        tabPanels[2] = BuildPersonalPanel();
        tabPanels[3] = BuildMedicalPanel();
        tabPanels[4] = BuildCommendationsPanel();

        // Every panel is added up front, and ShowTab decides which one is displayed.
        foreach (var panel in tabPanels)
            right.Add(panel);
    }

    VisualElement BuildReasonsPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        AddTabSectionLabel(scroll, "Mission status");

        // The padding spaces give both labels the same 13-character width.
        AddTabEntry(scroll, "Awoken:      " + CrewMembers.OzzyMandiaz.awokenDate,    StatReadoutState.Normal);
        AddTabEntry(scroll, "In storage:  " + CrewMembers.OzzyMandiaz.timeInHibernation, StatReadoutState.Normal);

        // A null or empty list drops the section label too, instead of leaving an empty heading.
        if (CrewMembers.OzzyMandiaz.reasonsForAwakening != null &&
            CrewMembers.OzzyMandiaz.reasonsForAwakening.Length > 0)
        {
            AddTabSectionLabel(scroll, "Reasons for awakening");
            foreach (var r in CrewMembers.OzzyMandiaz.reasonsForAwakening)
                AddTabEntry(scroll, "• " + r, StatReadoutState.Warning);
        }

        return panel;
    }

    /// <summary>
    /// Loads a mugshot from Resources/Mugshots and recolors it green-on-near-black.
    /// The original luminance drives the blend: dark source pixels become the ink,
    /// bright ones become the paper — preserving the photo's detail and shading
    /// while normalizing the printout to the scanner's look.
    /// </summary>
    static Sprite LoadRecoloredMugshot(string name)
    {
        // Null or empty names return null without touching Resources.
        if (string.IsNullOrEmpty(name)) return null;

        // The path is relative to a Resources folder and omits the file extension.
        var source = Resources.Load<Texture2D>("Mugshots/" + name);
        if (source == null)
        {
            Debug.LogWarning("[WelcomeScreen] Mugshot not found at Resources/Mugshots/" + name);
            return null;
        }

        Color[] pixels;
        try
        {
            pixels = source.GetPixels();
        }
        catch
        {
            Debug.LogWarning("[WelcomeScreen] Mugshot '" + name + "' is not Read/Write enabled — showing unrecolored");
            // An unreadable texture falls back to a sprite of the untouched source that covers the
            // whole texture with a centered pivot.
            return Sprite.Create(source, new Rect(0, 0, source.width, source.height), new Vector2(0.5f, 0.5f));
        }

        for (int i = 0; i < pixels.Length; i++)
        {
            float lum = pixels[i].grayscale;
            // Luminance picks the blend point: 0 gives pure ink, 1 gives pure paper, and 0.25
            // gives a colour a quarter of the way from ink to paper.
            pixels[i] = Color.Lerp(MugshotInk, MugshotPaper, lum);
        }

        // The result goes into a new RGBA32 texture without mipmaps, so the source asset is left
        // unchanged; Apply uploads the pixels before the sprite is made.
        var recolored = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
        recolored.SetPixels(pixels);
        recolored.Apply();

        return Sprite.Create(recolored,
            new Rect(0, 0, recolored.width, recolored.height),
            new Vector2(0.5f, 0.5f));
    }

    VisualElement BuildServiceRecordPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        // Each record line becomes one Normal entry, in array order, with no section label.
        foreach (string entry in CrewMembers.OzzyMandiaz.serviceRecordEntries)
            AddTabEntry(scroll, entry, StatReadoutState.Normal);

        return panel;
    }

    VisualElement BuildPersonalPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        // Each section stands alone, so an empty hobbies list still lets the notes section show,
        // and the reverse also holds.
        if (CrewMembers.OzzyMandiaz.hobbies != null && CrewMembers.OzzyMandiaz.hobbies.Length > 0)
        {
            AddTabSectionLabel(scroll, "Interests");
            foreach (var h in CrewMembers.OzzyMandiaz.hobbies)
                AddTabEntry(scroll, "• " + h, StatReadoutState.Normal);
        }

        if (!string.IsNullOrEmpty(CrewMembers.OzzyMandiaz.personalNotes))
        {
            AddTabSectionLabel(scroll, "Notes");
            AddTabEntry(scroll, CrewMembers.OzzyMandiaz.personalNotes, StatReadoutState.Normal);
        }

        return panel;
    }

    VisualElement BuildMedicalPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        if (CrewMembers.OzzyMandiaz.medicalNotes != null && CrewMembers.OzzyMandiaz.medicalNotes.Length > 0)
        {
            AddTabSectionLabel(scroll, "Medical");
            foreach (var note in CrewMembers.OzzyMandiaz.medicalNotes)
                AddTabEntry(scroll, note, StatReadoutState.Normal);
        }

        if (!string.IsNullOrEmpty(CrewMembers.OzzyMandiaz.psychProfile))
        {
            AddTabSectionLabel(scroll, "Psychological");
            AddTabEntry(scroll, CrewMembers.OzzyMandiaz.psychProfile, StatReadoutState.Normal);
        }

        return panel;
    }

    VisualElement BuildCommendationsPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        if (CrewMembers.OzzyMandiaz.commendations != null && CrewMembers.OzzyMandiaz.commendations.Length > 0)
        {
            AddTabSectionLabel(scroll, "Commendations");
            foreach (var c in CrewMembers.OzzyMandiaz.commendations)
                AddTabEntry(scroll, "• " + c, StatReadoutState.Normal);
        }

        return panel;
    }

    // ------------------------------------------------------------ TAB LOGIC

    void ShowTab(int index)
    {
        currentTab = index;
        // Panels that are not current get DisplayStyle.None, so they take no layout space rather
        // than merely being invisible.
        for (int i = 0; i < tabPanels.Length; i++)
            tabPanels[i].style.display = (i == currentTab) ? DisplayStyle.Flex : DisplayStyle.None;

        tabNameLabel.text = TabNames[currentTab].ToUpper();
        // The counter is one-based, so index 2 shows "3 / 5".
        tabNavLabel.text  = $"{currentTab + 1} / {TabNames.Length}";

        UpdateTabVerb();
    }

    void UpdateTabVerb()
    {
        // The verb is the same for every tab, so calling this from ShowTab only re-applies it.
        leftClickVerb = "Change View";
    }

    public override void BasicInteraction(InteractionMode mode, SCInputButton button)
    {
        // Only left clicks change tabs, and every other button is ignored here.
        if (button != SCInputButton.LeftClick) return;
        // The modulo wraps the last tab back to the first: from index 4, (4 + 1) % 5 = 0.
        ShowTab((currentTab + 1) % TabNames.Length);
    }

    // ================================================================ HELPERS

    static ScrollView MakeTabScroll()
    {
        // Both scrollbars are hidden, but the element is still a vertical ScrollView holding the
        // tab's entries.
        var scroll = new ScrollView(ScrollViewMode.Vertical)
        {
            verticalScrollerVisibility   = ScrollerVisibility.Hidden,
            horizontalScrollerVisibility = ScrollerVisibility.Hidden,
        };
        scroll.AddToClassList("personnel-tab-scroll");
        return scroll;
    }

    static void AddSectionHeader(VisualElement parent, string text)
    {
        var el = new Label { text = text.ToUpper() };
        el.AddToClassList("personnel-section-header");
        parent.Add(el);
    }

    /// <summary>
    /// This counts only rendered rows, because skipped empty fields do not advance it, so the
    /// stripes keep alternating.
    /// </summary>
    int _fieldIndex;

    void AddField(VisualElement parent, string key, string value)
    {
        if (string.IsNullOrEmpty(value)) return;

        var row = new VisualElement();
        row.AddToClassList("personnel-field");
        // Rows at odd counts (the second, fourth and so on) get the alternate class.
        if (_fieldIndex % 2 == 1)
            row.AddToClassList("personnel-field-alt");
        _fieldIndex++;

        var keyEl = new Label { text = key };
        keyEl.AddToClassList("personnel-key");

        var valEl = new Label { text = value };
        valEl.AddToClassList("personnel-value");

        row.Add(keyEl);
        row.Add(valEl);
        parent.Add(row);
    }

    static void AddBullet(VisualElement parent, string text)
    {
        var el = new Label { text = "  • " + text };
        el.AddToClassList("personnel-bullet");
        parent.Add(el);
    }

    static void AddTabSectionLabel(VisualElement parent, string text)
    {
        var el = new Label { text = text.ToUpper() };
        el.AddToClassList("personnel-tab-section");
        parent.Add(el);
    }

    static void AddTabEntry(VisualElement parent, string text, StatReadoutState state = StatReadoutState.Normal)
    {
        var el = new Label { text = text };
        el.AddToClassList("personnel-tab-entry");

        // Normal, and any state not listed here, adds no extra class, while Danger maps to
        // status-danger.
        string stateClass = state switch
        {
            StatReadoutState.Warning => "status-warning",
            StatReadoutState.Danger  => "status-danger",
            _                        => null
        };
        if (stateClass != null) el.AddToClassList(stateClass);

        parent.Add(el);
    }
}
