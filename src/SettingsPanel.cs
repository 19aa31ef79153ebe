/*
 * Builds a tabbed settings menu with Audio, Graphics, Interface and Controls tabs. Each tab's
 * content comes from a Build method that reads the live PiperMain.p.settings for initial values
 * and a fresh Settings instance for defaults. Every row's change handler writes the new value back
 * into the live settings, applies it where a target exists, and saves. Each builder also gathers
 * one reset action per row and passes them to AddResetBar. A reset sets a control's value or
 * choice, so it goes through the same handlers as a player edit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SettingsPanel : MenuViewPanel
{
    public SettingsPanel()
    {
        AddToClassList("menu-view-panel--settings");

        Label title = new("Settings");
        title.AddToClassList("load-game-title");
        Add(title);

        VisualElement tabBar = new();
        tabBar.AddToClassList("settings-tab-bar");
        Add(tabBar);

        VisualElement audioContent = MakeContent();
        VisualElement graphicsContent = MakeContent();
        VisualElement interfaceContent = MakeContent();
        VisualElement controlsContent = MakeContent();
        Add(audioContent);
        Add(graphicsContent);
        Add(interfaceContent);
        Add(controlsContent);

        Button audioTab = MakeTab("Audio");
        Button graphicsTab = MakeTab("Graphics");
        Button interfaceTab = MakeTab("Interface");
        Button controlsTab = MakeTab("Controls");
        tabBar.Add(audioTab);
        tabBar.Add(graphicsTab);
        tabBar.Add(interfaceTab);
        tabBar.Add(controlsTab);

        // SelectTab pairs these two arrays by index, and the click callbacks below pass those same
        // indices, so all three must stay in the same order.
        Button[] tabs = { audioTab, graphicsTab, interfaceTab, controlsTab };
        VisualElement[] contents = { audioContent, graphicsContent, interfaceContent, controlsContent };

        // Sets the class on exactly one tab and its content and clears it on the others; for
        // example, index 2 marks only the Interface tab "selected" and its content "active". An
        // out-of-range index clears the classes on all of them.
        void SelectTab(int index)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i].EnableInClassList("selected", i == index);
                contents[i].EnableInClassList("active", i == index);
            }
        }

        audioTab.RegisterCallback<ClickEvent>(_ => SelectTab(0));
        graphicsTab.RegisterCallback<ClickEvent>(_ => SelectTab(1));
        interfaceTab.RegisterCallback<ClickEvent>(_ => SelectTab(2));
        controlsTab.RegisterCallback<ClickEvent>(_ => SelectTab(3));

        // The builders read PiperMain.p.settings directly, so PiperMain.p and its settings must
        // already be set when this panel is constructed.
        BuildAudio(audioContent);
        BuildGraphics(graphicsContent);
        BuildInterface(interfaceContent);
        BuildControls(controlsContent);

        // Without this initial call, no tab or content would carry the "selected" or "active"
        // classes until the player clicks a tab.
        SelectTab(0);
    }

    static Button MakeTab(string text)
    {
        Button tab = new();
        tab.text = text;
        tab.AddToClassList("settings-tab");
        return tab;
    }

    static VisualElement MakeContent()
    {
        VisualElement content = new();
        content.AddToClassList("settings-content");
        return content;
    }

    static void BuildAudio(VisualElement content)
    {
        Settings settings = PiperMain.p.settings;
        // A freshly constructed Settings only supplies the default values used by the Reset
        // buttons and reset actions; it is never saved.
        Settings defaults = new Settings();
        List<Action> resets = new();

        // The slider runs from 0 to 1 and is shown as a percentage; for example, 0.426 becomes
        // 42.6, which rounds to "43%". AudioListener.volume is set too, so the change is heard at
        // once.
        resets.Add(AddSliderRow(content, "Master Volume", 0f, 1f, settings.masterVolume, defaults.masterVolume,
            v => Mathf.RoundToInt(v * 100f) + "%", v =>
            {
                PiperMain.p.settings.masterVolume = v;
                AudioListener.volume = v;
                PiperMain.p.settings.save();
            }));

        resets.Add(AddSliderRow(content, "Music Volume", 0f, 1f, settings.musicVolume, defaults.musicVolume,
            v => Mathf.RoundToInt(v * 100f) + "%", v =>
            {
                PiperMain.p.settings.musicVolume = v;
                // With no running game or music manager, the null-conditionals skip the live
                // update, but the value is still stored and saved.
                PiperMain.p.game?.musicManager?.SetMusicVolume(v);
                PiperMain.p.settings.save();
            }));

        AddResetBar(content, resets);
    }

    static void BuildGraphics(VisualElement content)
    {
        Settings settings = PiperMain.p.settings;
        Settings defaults = new Settings();
        List<Action> resets = new();

        // The controls are created before the rows so that RefreshFramerateRows and the reset
        // actions can read and set them directly.
        Toggle vsyncToggle = new() { value = settings.vsyncEnabled };
        Toggle limitFpsToggle = new() { value = settings.limitFramerate };
        IntegerField targetFpsField = new() { value = settings.targetFramerate };

        VisualElement vsyncRow   = MakeToggleRow("VSync", vsyncToggle, defaults.vsyncEnabled);
        VisualElement limitFpsRow     = MakeToggleRow("Limit Framerate", limitFpsToggle, defaults.limitFramerate);
        VisualElement targetFpsRow = MakeIntRow("Target Framerate", targetFpsField, defaults.targetFramerate);

        content.Add(vsyncRow);
        content.Add(limitFpsRow);
        content.Add(targetFpsRow);

        // These actions set the control values, which fire the change callbacks below whenever the
        // value actually differs, so a reset also applies and saves.
        resets.Add(() => vsyncToggle.value = defaults.vsyncEnabled);
        resets.Add(() => limitFpsToggle.value = defaults.limitFramerate);
        resets.Add(() => targetFpsField.value = defaults.targetFramerate);

        vsyncToggle.RegisterValueChangedCallback(evt =>
        {
            PiperMain.p.settings.vsyncEnabled = evt.newValue;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
            RefreshFramerateRows();
        });
        limitFpsToggle.RegisterValueChangedCallback(evt =>
        {
            PiperMain.p.settings.limitFramerate = evt.newValue;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
            RefreshFramerateRows();
        });
        targetFpsField.RegisterValueChangedCallback(evt =>
        {
            // Framerates below 1 are rewritten; for example, typing 0 or -5 shows 1 in the field
            // without firing this callback again, and 1 is what gets stored.
            int clamped = Mathf.Max(1, evt.newValue);
            if (clamped != evt.newValue)
                targetFpsField.SetValueWithoutNotify(clamped);
            PiperMain.p.settings.targetFramerate = clamped;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
        });

        // Limit Framerate is only meaningful with VSync off; the Target Framerate
        // field only takes effect when its limiter is on.
        void RefreshFramerateRows()
        {
            // Trace: VSync on hides both rows; VSync off with the limiter off shows only Limit
            // Framerate; VSync off with the limiter on shows both rows.
            limitFpsRow.style.display = vsyncToggle.value ? DisplayStyle.None : DisplayStyle.Flex;
            targetFpsRow.style.display = vsyncToggle.value || !limitFpsToggle.value
                ? DisplayStyle.None : DisplayStyle.Flex;
        }
        // Runs once at build time so row visibility matches the loaded settings before any toggle
        // changes.
        RefreshFramerateRows();

        // The range is 0.15 to 0.65, shown as a percentage; for example, 0.5 reads "50%".
        resets.Add(AddSliderRow(content, "Ambient Light", 0.15f, 0.65f, settings.ambientBrightness, defaults.ambientBrightness,
            v => Mathf.RoundToInt(v * 100f) + "%", v =>
            {
                PiperMain.p.settings.ambientBrightness = v;
                PiperMain.p.ApplyDisplaySettings();
                PiperMain.p.settings.save();
            }));

        AddResetBar(content, resets);
    }

    static void BuildInterface(VisualElement content)
    {
        Settings settings = PiperMain.p.settings;
        Settings defaults = new Settings();
        List<Action> resets = new();

        // The same preview instance is captured later by the Font Size handler and the skin row,
        // so changing either restyles the preview in place.
        VisualElement preview = TooltipPreview.Build();
        preview.EnableInClassList("hud-font-normal", settings.hudFontSize == HudFontSize.Normal);
        // Style the preview with the HUD skin before adding it.
        preview.AddToClassList("skin-scope");
        ApplyPreviewSkin(preview);
        // The skin row is added first, so it is the top row; its reset action sets the dropdown
        // back to "Default".
        resets.Add(AddSkinRow(content, preview));

        // Options are every HudFontSize value in declaration order, labelled with ToString. Only
        // Normal adds the "hud-font-normal" class to the preview.
        resets.Add(AddChoiceRow(content, "Font Size", (HudFontSize[])Enum.GetValues(typeof(HudFontSize)),
            v => v.ToString(), settings.hudFontSize, defaults.hudFontSize, v =>
        {
            PiperMain.p.settings.hudFontSize = v;
            preview.EnableInClassList("hud-font-normal", v == HudFontSize.Normal);
            ApplyHudSettings();
        }));

        resets.Add(AddChoiceRow(content, "HUD Aspect Ratio", (HudAspect[])Enum.GetValues(typeof(HudAspect)),
            v => v.DisplayName(), settings.hudAspect, defaults.hudAspect, v =>
        {
            PiperMain.p.settings.hudAspect = v;
            ApplyHudSettings();
        }));

        // The label shows both the vertical angle and the horizontal angle derived from the
        // current screen aspect. Screen size is re-read each time format runs, which is why this
        // row uses liveValue.
        resets.Add(AddSliderRow(content, "Field of View", 60f, 110f, settings.fieldOfView, defaults.fieldOfView,
            v => $"{Mathf.RoundToInt(v)}° ({HorizontalFov(v)}° horiz)", v =>
            {
                PiperMain.p.settings.fieldOfView = v;
                PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings);
                PiperMain.p.settings.save();
            }, liveValue: true));

        // Scrollable preview of the tooltip.
        Label previewCaption = new("Preview");
        previewCaption.AddToClassList("settings-preview-caption");
        content.Add(previewCaption);
        // The preview sits in a vertical scroll view below the rows, and the Reset to Defaults bar
        // comes last.
        ScrollView previewScroll = new(ScrollViewMode.Vertical);
        previewScroll.AddToClassList("settings-preview-scroll");
        previewScroll.Add(preview);
        content.Add(previewScroll);

        AddResetBar(content, resets);
    }

    static void ApplyPreviewSkin(VisualElement preview)
    {
        // Uses the chosen HUD skin if there is one, otherwise the default. The sheets are cleared
        // first so that switching skins replaces the previous skin's sheets instead of adding to
        // them.
        UiSkin skin = UiSkins.Chosen(UiSurface.Hud) ?? UiSkins.LoadDefault(UiSurface.Hud);
        preview.styleSheets.Clear();
        foreach (StyleSheet sheet in skin.sheets)
            preview.styleSheets.Add(sheet);
    }

    static Action AddSkinRow(VisualElement content, VisualElement preview)
    {
        // Loads every UiSkin under the Resources folder "UiSkins", keeps only the HUD ones, and
        // sorts them by ordinal name. This makes the dropdown order stable, and names stays
        // index-aligned with skins.
        List<UiSkin> skins = new(Resources.LoadAll<UiSkin>("UiSkins"));
        skins.RemoveAll(k => k.surface != UiSurface.Hud);
        skins.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.Ordinal));
        // Skin asset names carry the surface name as a prefix, which isn't a nice label.
        string SkinName(UiSkin k) => k.name[UiSurface.Hud.ToString().Length..];
        List<string> names = skins.ConvertAll(SkinName);

        VisualElement row = new();
        row.AddToClassList("settings-row");
        Label label = new("Skin");
        label.AddToClassList("settings-row-label");
        row.Add(label);

        // An empty stored skin means "Default". If the stored name is not in the list, IndexOf
        // returns -1, which is clamped to 0, so the first sorted entry is shown without firing the
        // callback.
        string current = string.IsNullOrEmpty(PiperMain.p.settings.hudSkin)
            ? "Default" : PiperMain.p.settings.hudSkin;
        DropdownField dropdown = new(names, Mathf.Max(0, names.IndexOf(current)));
        dropdown.AddToClassList("settings-dropdown");
        row.Add(dropdown);

        dropdown.RegisterValueChangedCallback(evt =>
        {
            // "Default" is stored as an empty string and restores the default HUD skin. Any other
            // name is mapped back to its asset through the matching index in names.
            PiperMain.p.settings.hudSkin = evt.newValue == "Default" ? "" : evt.newValue;
            if (evt.newValue == "Default")
                UiSkins.ResetSkin(UiSurface.Hud);
            else
                UiSkins.SetSkin(UiSurface.Hud, skins[names.IndexOf(evt.newValue)]);
            ApplyPreviewSkin(preview);
            ApplyHudSettings();
        });

        // Both this button and the returned reset action go through the dropdown value, so the
        // change callback runs only when the skin was not already "Default".
        Button resetButton = new(() => dropdown.value = "Default");
        resetButton.text = "Reset";
        resetButton.AddToClassList("settings-reset-btn");
        row.Add(resetButton);

        content.Add(row);
        return () => dropdown.value = "Default";
    }

    /// <summary>
    /// For example, with a vertical angle of 60° and a 16:9 screen: tan 30° ≈ 0.577, times 1.778 ≈
    /// 1.026, atan ≈ 45.7°, doubled ≈ 91.5, which rounds to 91.
    /// </summary>
    static int HorizontalFov(float verticalDegrees)
    {
        float aspect = (float)Screen.width / Screen.height;
        return Mathf.RoundToInt(2f * Mathf.Atan(Mathf.Tan(verticalDegrees * 0.5f * Mathf.Deg2Rad) * aspect) * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Used by the font size, aspect and skin handlers, which save and then notify through
    /// UiSettings.NotifyChanged.
    /// </summary>
    static void ApplyHudSettings()
    {
        PiperMain.p.settings.save();
        UiSettings.NotifyChanged();
    }

    static VisualElement MakeToggleRow(string labelText, Toggle toggle, bool defaultValue)
    {
        VisualElement row = new();
        row.AddToClassList("settings-row");

        Label label = new(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);
        row.Add(toggle);

        VisualElement spacer = new();
        // The growing spacer pushes the Reset button to the far end of the row.
        spacer.style.flexGrow = 1;
        row.Add(spacer);

        // Setting the value fires the toggle's change callback when it differs, so this applies
        // and saves like a manual click.
        Button resetButton = new(() => toggle.value = defaultValue);
        resetButton.text = "Reset";
        resetButton.AddToClassList("settings-reset-btn");
        row.Add(resetButton);
        return row;
    }

    static VisualElement MakeIntRow(string labelText, IntegerField field, int defaultValue)
    {
        VisualElement row = new();
        row.AddToClassList("settings-row");

        Label label = new(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);
        row.Add(field);

        // Setting the field's value goes through the same change callback, including the framerate
        // clamp.
        Button resetButton = new(() => field.value = defaultValue);
        resetButton.text = "Reset";
        resetButton.AddToClassList("settings-reset-btn");
        row.Add(resetButton);
        return row;
    }

    static void BuildControls(VisualElement content)
    {
        Settings settings = PiperMain.p.settings;
        Settings defaults = new Settings();
        List<Action> resets = new();

        Toggle crouchToggleToggle = new() { value = settings.crouchToggleMode };
        content.Add(MakeToggleRow("Crouch Toggle Mode", crouchToggleToggle, defaults.crouchToggleMode));
        resets.Add(() => crouchToggleToggle.value = defaults.crouchToggleMode);
        // After storing the value, the change is pushed to the player object if a game is running,
        // then saved.
        crouchToggleToggle.RegisterValueChangedCallback(evt =>
        {
            PiperMain.p.settings.crouchToggleMode = evt.newValue;
            PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings);
            PiperMain.p.settings.save();
        });

        // The range is 5 to 25, shown as a whole number.
        resets.Add(AddSliderRow(content, "Move Speed", 5f, 25f, settings.moveSpeed, defaults.moveSpeed,
            v => $"{Mathf.RoundToInt(v)}", v =>
            {
                PiperMain.p.settings.moveSpeed = v;
                PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings);
                PiperMain.p.settings.save();
            }));

        // The range is 0.5 to 5, shown with one decimal; for example, 1.26 reads "1.3".
        resets.Add(AddSliderRow(content, "Mouse Sensitivity", 0.5f, 5f, settings.mouseSensitivity, defaults.mouseSensitivity,
            v => v.ToString("F1"), v =>
            {
                PiperMain.p.settings.mouseSensitivity = v;
                PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings);
                PiperMain.p.settings.save();
            }));

        AddResetBar(content, resets);
    }

    static Action AddSliderRow(
        VisualElement content,
        string labelText,
        float min,
        float max,
        float value,
        float defaultValue,
        Func<float, string> format,
        Action<float> onChange,
        bool liveValue = false)
    {
        VisualElement row = new();
        row.AddToClassList("settings-row");

        Label label = new(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);

        // The initial value is set before any callback is registered, so building the row never
        // calls onChange or saves.
        Slider slider = new()
        {
            lowValue = min,
            highValue = max,
            value = value
        };
        row.Add(slider);

        Label valueLbl = new(format(value));
        valueLbl.AddToClassList("settings-row-value");
        row.Add(valueLbl);

        // live rows track a value the player doesn't drive here, so refresh the label on a timer
        if (liveValue)
        {
            valueLbl.AddToClassList("settings-row-value--wide");
            // Recomputes the label from the slider's value every 500 ms, so a format that reads
            // outside state stays current even while the slider is not moved.
            valueLbl.schedule.Execute(() => valueLbl.text = format(slider.value)).Every(500); // ms
        }

        // Player edits and resets both come through here: the label is updated first, then
        // onChange stores and applies the value.
        slider.RegisterValueChangedCallback(evt =>
        {
            valueLbl.text = format(evt.newValue);
            onChange(evt.newValue);
        });

        // Resetting through slider.value fires the callback above only when the value differs from
        // the default.
        Button resetButton = new(() => slider.value = defaultValue);
        resetButton.text = "Reset";
        resetButton.AddToClassList("settings-reset-btn");
        row.Add(resetButton);

        content.Add(row);
        return () => slider.value = defaultValue;
    }

    static Action AddChoiceRow<T>(
        VisualElement content,
        string labelText,
        T[] options,
        Func<T, string> name,
        T value,
        T defaultValue,
        Action<T> onChange)
    {
        VisualElement row = new();
        row.AddToClassList("settings-row");

        Label label = new(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);

        VisualElement group = new();
        group.AddToClassList("settings-choice-group");
        row.Add(group);

        // buttons is index-aligned with options, so Select can match each button to its option by
        // position.
        Button[] buttons = new Button[options.Length];
        for (int i = 0; i < options.Length; i++)
        {
            // A copy is taken per iteration so that each button's lambda selects its own option
            // rather than a shared loop variable.
            T option = options[i];
            buttons[i] = new Button(() => Select(option, true)) { text = name(option) };
            buttons[i].AddToClassList("settings-choice");
            group.Add(buttons[i]);
        }

        // Highlights the buttons whose option equals the selected one, using the type's default
        // equality. notify is false only for the initial state, so building the row does not call
        // onChange.
        void Select(T selected, bool notify)
        {
            for (int i = 0; i < options.Length; i++)
                buttons[i].EnableInClassList("selected", EqualityComparer<T>.Default.Equals(options[i], selected));
            if (notify)
                onChange(selected);
        }

        Select(value, false);

        // Unlike the slider and toggle resets, a choice reset always calls onChange and saves,
        // even if the default is already selected.
        Button resetButton = new(() => Select(defaultValue, true));
        resetButton.text = "Reset";
        resetButton.AddToClassList("settings-reset-btn");
        row.Add(resetButton);

        content.Add(row);
        return () => Select(defaultValue, true);
    }

    /// <summary>
    /// The "Reset to Defaults" button runs every collected action in the order the rows were added,
    /// and each action goes through the same change paths as a manual edit.
    /// </summary>
    static void AddResetBar(VisualElement content, List<Action> resets)
    {
        VisualElement bar = new();
        bar.AddToClassList("settings-action-bar");
        Button resetAll = new(() =>
        {
            foreach (Action reset in resets) reset();
        });
        resetAll.text = "Reset to Defaults";
        resetAll.AddToClassList("settings-reset-all-btn");
        bar.Add(resetAll);
        content.Add(bar);
    }
}
