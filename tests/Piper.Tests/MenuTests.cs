using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The menus' own rules: which saves the Load Game panel offers, the HUD settings kept in the settings file, and the
// frame rate that the Graphics settings set.
// In the "PiperMain" collection: each test sets HOME, as other tests of that collection do.
[Collection("PiperMain")]
public class MenuTests {
    /// <summary>
    /// A fresh HOME for each test, so saves and settings from other tests are never seen.
    /// </summary>
    public MenuTests() {
        string home = Directory.CreateTempSubdirectory("piper-menu").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        // Constants.profileFolder is under the documents folder, which .NET only gives if it exists.
        Directory.CreateDirectory(Path.Join(home, "Documents"));
    }

    [Fact]
    public void loadGamePanelOffersTheSavesThisBuildCanLoad() {
        var actions = new InertMenuActions();
        var invoked = new List<string>();
        actions.Invoked += invoked.Add;
        var panel = new LoadGamePanel(actions);
        new GameObject("menu").AddComponent<UIDocument>().rootVisualElement.Add(panel); // events reach only elements in a panel

        Directory.CreateDirectory(Constants.saveGameFolder);
        byte[] save = new World().save();
        File.WriteAllBytes(Path.Join(Constants.saveGameFolder, "save0001.bin"), save);
        byte[] older = (byte[])save.Clone();
        // The save version sits at byte offset 4. One less makes a save that is listed but does
        // not load.
        BitConverter.GetBytes(Constants.saveVersion - 1).CopyTo(older, 4);
        File.WriteAllBytes(Path.Join(Constants.saveGameFolder, "save0002.bin"), older);
        File.WriteAllText(Path.Join(Constants.saveGameFolder, "notes.txt"), "not a save");
        panel.RefreshList();

        List<Button> entries = panel.Query<Button>().ToList();
        // notes.txt is not offered.
        Assert.Equal(new[] { "save0001.bin", "save0002.bin" }, entries.Select(b => b.name).OrderBy(n => n));
        foreach (Button entry in entries) entry.SendEvent(ClickEvent.GetPooled());
        // Clicking every entry loads only the current-version save.
        Assert.Equal(new[] { "LoadGame(save0001.bin, migrate: False)" }, invoked);
    }

    [Fact]
    public void hudAspectAndFontSizeSurviveSaveAndLoad() {
        var settings = new Settings { hudAspect = HudAspect.Ratio21x9, hudFontSize = HudFontSize.Normal };
        settings.save();
        var loaded = new Settings();
        loaded.load();
        Assert.Equal(HudAspect.Ratio21x9, loaded.hudAspect);
        Assert.Equal(HudFontSize.Normal, loaded.hudFontSize);
    }

    // The Graphics tab's Target Framerate sets the game's frame rate once VSync is off and Limit Framerate on, and
    // takes no number under 1.
    [Fact]
    public void targetFramerateSetsTheFrameRateOnlyWithItsLimiterOn() {
        SystemInit.init(); // the prototypes that the Interface tab's previews show
        TestGame.game();
        PiperMain.p.settings = new Settings();
        var panel = new SettingsPanel();
        new GameObject("menu").AddComponent<UIDocument>().rootVisualElement.Add(panel);
        // A control is found by its label's text, as the T in the label's parent.
        T control<T>(string label) where T : VisualElement => panel.Query<Label>().Where(l => l.text == label).First().parent.Q<T>();

        control<Toggle>("VSync").value = false;
        control<IntegerField>("Target Framerate").value = 30;
        // -1 while the limiter is off.
        Assert.Equal(-1, Application.targetFrameRate);
        control<Toggle>("Limit Framerate").value = true;
        Assert.Equal(30, Application.targetFrameRate);
        control<IntegerField>("Target Framerate").value = 0;
        // 0 is raised to 1, the least the field takes.
        Assert.Equal(1, control<IntegerField>("Target Framerate").value);
        Assert.Equal(1, Application.targetFrameRate);
        control<Toggle>("VSync").value = true;
        // VSync back on clears the limit to -1.
        Assert.Equal(-1, Application.targetFrameRate);
    }
}
