using System.IO;
using Xunit;

// The start's input script on the UI controls, as a player works them: a text field focused by a click takes what is
// typed, Backspace included, and its panel follows its changes; `click` finds a button that shows no text by its USS
// class; `set` moves a slider, picks a dropdown choice, ticks a toggle and enters an integer field's number found by the
// label before it, and the settings file follows. In the "PiperMain" collection with StartTests, whose start they use.
[Collection("PiperMain")]
public class ControlTests {
    // The credits' search field has the focus once its panel opens; the Discord button takes it (what is typed then goes
    // nowhere), and a click gives it back with the text selected, so that the typing replaces it.
    [Fact]
    public void aClickedTextFieldTakesTypedText() {
        // The typing before the Discord click is lost and "rivx" then Backspace leaves "riv",
        // which the screen shows as "[riv]". That query keeps "Sam Rivera" and drops "Alex
        // Carter", so "alex" did not stay in the field.
        var (code, output, _) = StartTests.start("",
            "wait 5", "click Credits", "wait 2", "type alex", "click menu-social-icon-btn--discord", "type x",
            "click creditsSearch", "type rivx", "key Backspace", "wait 2", "screen", "quit");
        // The output goes with the assertion so that a failed start shows its log.
        Assert.True(code == 0, output);
        Assert.Contains("Application.OpenURL: https://discord.gg/", output);
        Assert.Contains("[riv]", output);
        Assert.Contains("Sam Rivera", output);
        Assert.DoesNotContain("Alex Carter", output);
    }

    [Fact]
    public void setWorksSlidersDropdownsTogglesAndIntegerFields() {
        // VSync is turned off before Limit Framerate is turned on, the order the Graphics tab
        // needs before Target Framerate applies (see MenuTests).
        var (code, output, home) = StartTests.start("",
            "wait 5", "click Settings", "wait 2", "set Field of View 90", "set Skin HornetGreen", "set VSync false",
            "wait 2", "set Limit Framerate true", "wait 2", "set Target Framerate 30", "wait 2", "quit");
        Assert.True(code == 0, output);
        string settings = File.ReadAllText(Path.Join(home, "Documents", "PipeGame", "settings.json"));
        // The trailing comma makes "90" the whole value, so a stored 900 would fail.
        Assert.Contains("\"fieldOfView\": 90,", settings);
        Assert.Contains("\"hudSkin\": \"HornetGreen\"", settings);
        Assert.Contains("\"vsyncEnabled\": false,", settings);
        Assert.Contains("\"targetFramerate\": 30,", settings);
    }
}
