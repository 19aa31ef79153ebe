using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The debug menu's jobs as a player reaches them from the start (StartTests.start, a process with its own HOME): a game
// recorded with "Start recording on load" played back by a replay's speed button, the session activity log's respawns
// and teleports, the Demo Scene, and the cutscene keys in a plain game. In the "PiperMain" collection: loading a save
// sets the global prototypes.
[Collection("PiperMain")]
public class ReplayTests {
    /// <summary>
    /// Reads the first save slot under the process's HOME; SystemInit.init runs first because
    /// loading a save sets the global prototypes.
    /// </summary>
    static World load(string home) {
        SystemInit.init();
        var world = new World();
        world.load(File.ReadAllBytes(Path.Join(home, "Documents", "PipeGame", "Saves", "save0001.bin")), false);
        return world;
    }

    // Recorded: the LogoZoom cutscene's game, where the player respawns ("Unstuck") near tick 160. Played back at speed
    // 2 for 110 frames, the save holds the replayed respawn, some 220 ticks in.
    [Fact]
    public void aRecordedGamePlaysBackAtTheButtonsSpeed() {
        // The record toggle is set before the LogoZoom game, which has one Unstuck respawn. Then,
        // in a new game, "click 2" plays the recording back at speed 2 for 110 frames, about 220
        // ticks.
        var (code, output, home) = StartTests.start("",
            "wait 5", "click newGame", "wait 10", "key Space", "wait 100",
            "key F1", "wait 2", "click record-toggle", "wait 1", "click LogoZoom", "wait 10", "key Space", "wait 100",
            "key Escape", "wait 3", "click Unstuck", "wait 100", "key Space", "wait 80",
            "key Escape", "wait 3", "click Quit to Menu", "wait 10",
            "click newGame", "wait 10", "key Space", "wait 100", "key F1", "wait 2", "click 2", "wait 110",
            "key Escape", "wait 3", "click save", "wait 5", "click Quit to Desktop", "wait 5");
        Assert.True(code == 0, output);
        Assert.Contains("Loading save from replay file", output);
        World world = load(home);
        // The one respawn, replayed, counts one human wasted.
        Assert.Equal(1ul, world.data.humansWasted);
        // The range allows some ticks either side of 110 × 2 = 220.
        Assert.InRange((int)world.data.currentTick, 200, 250);
    }

    // Walked 9 m, then respawned twice: the first respawn's 9 m jump back to the spawn point is no travel.
    [Fact]
    public void theSessionLogCountsRespawnsAndNotTheirJumps() {
        string[] unstuck = { "key Escape", "wait 3", "click Unstuck", "wait 100", "key Space", "wait 100" };
        var (code, output, home) = StartTests.start("",
            new[] { "wait 5", "click newGame", "wait 10", "key Space", "wait 100", "hold W 60", "wait 61" }
            .Concat(unstuck).Concat(unstuck).Concat(new[] { "key Escape", "wait 3", "click Quit to Desktop", "wait 5" })
            .ToArray());
        Assert.True(code == 0, output);
        string log = File.ReadAllText(Path.Join(home, "Documents", "PipeGame", "session-activity-log.txt"));
        // The two spaces are as the log writes them; 60 held frames of W give the 9.0 m.
        Assert.Contains("distance 9.0 m  respawns 2", log);
    }

    // The Demo Scene stands the player on its floor; E, E, Q step the animated object's state 0 → 1 → 2 → 1 (logged).
    [Fact]
    public void theDemoSceneHoldsThePlayerAndTheAnimation() {
        var (code, output, _) = StartTests.start("",
            "wait 5", "click newGame", "wait 10", "key Space", "wait 5", "key F1", "wait 2", "click demoScene", "wait 130",
            "key E", "wait 2", "key E", "wait 2", "key Q", "wait 2", "key O", "wait 1",
            "key Escape", "wait 3", "click Quit to Desktop", "wait 5");
        Assert.True(code == 0, output);
        // The object's states are logged as lines of a single digit; any other one-digit line in
        // the output would join them.
        string[] states = output.Split('\n').Select(l => l.Trim()).Where(l => Regex.IsMatch(l, @"^\d$")).ToArray();
        Assert.Equal(new[] { "0", "1", "2", "1" }, states);
        // Group 1 is the y component, up to its trailing 'f'.
        var y = Regex.Match(output, @"pos = new Vector3\([^,]*, ([^f]*)f").Groups[1].Value; // the O key's line
        // The invariant culture reads the printed '.' as the decimal point.
        Assert.InRange(float.Parse(y, System.Globalization.CultureInfo.InvariantCulture), -0.05f, 0.1f);
    }

    // I, K and U with no cutscene set do nothing: the game goes on and saves.
    [Fact]
    public void cutsceneKeysInAPlainGameDoNothing() {
        var (code, output, home) = StartTests.start("",
            "wait 5", "click newGame", "wait 10", "key Space", "wait 100", "key I", "wait 2", "key K", "wait 2",
            "key U", "wait 2", "key Escape", "wait 3", "click save", "wait 5", "click Quit to Desktop", "wait 5");
        Assert.True(code == 0, output);
        Assert.True(File.Exists(Path.Join(home, "Documents", "PipeGame", "Saves", "save0001.bin")), output);
    }
}
