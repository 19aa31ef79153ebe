using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The menus' own rules: which saves the Load Game panel offers, and the HUD settings kept in the settings file.
// In the "PiperMain" collection: each test sets HOME, as other tests of that collection do.
[Collection("PiperMain")]
public class MenuTests {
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
        BitConverter.GetBytes(Constants.saveVersion - 1).CopyTo(older, 4);
        File.WriteAllBytes(Path.Join(Constants.saveGameFolder, "save0002.bin"), older);
        File.WriteAllText(Path.Join(Constants.saveGameFolder, "notes.txt"), "not a save");
        panel.RefreshList();

        List<Button> entries = panel.Query<Button>().ToList();
        Assert.Equal(new[] { "save0001.bin", "save0002.bin" }, entries.Select(b => b.name).OrderBy(n => n));
        foreach (Button entry in entries) entry.SendEvent(ClickEvent.GetPooled());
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
}
