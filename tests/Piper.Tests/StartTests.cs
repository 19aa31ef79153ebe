using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The start (player/) as a player runs it: a process of its own, since the game ends its process itself
// (NativeFuncs.TerminateProcess after the self-tests, on any error through ErrorHandler). Each run gets its own HOME,
// where the settings, saves and logs land. In the "PiperMain" collection: loading the save sets the global prototypes.
[Collection("PiperMain")]
public class StartTests {
    // Runs Player.dll beside the tests with these arguments and an input script; its exit code and what it printed.
    internal static (int code, string output, string home) start(string args, params string[] script) {
        // Each run gets a fresh temporary HOME, so no settings, saves or logs carry over from
        // another run.
        string home = Directory.CreateTempSubdirectory("piper-start").FullName;
        // Created up front because the profile folder goes under the documents folder, which a
        // fresh HOME doesn't have.
        Directory.CreateDirectory(Path.Join(home, "Documents")); // Constants.profileFolder: under the documents folder
        string scriptFile = Path.Join(home, "input.txt");
        File.WriteAllLines(scriptFile, script);
        // Under the dotnet host the same executable runs Player.dll, so it gets the same runtime
        // as the tests. Any other test host falls back to "dotnet" on the PATH.
        string dotnet = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
        var info = new ProcessStartInfo(dotnet) {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add(Path.Join(AppContext.BaseDirectory, "Player.dll"));
        // "--input" is passed only when there is a script. With none, the file is still written
        // (empty) but never named.
        if (script.Length > 0) { info.ArgumentList.Add("--input"); info.ArgumentList.Add(scriptFile); }
        foreach (string a in args.Split(' ', StringSplitOptions.RemoveEmptyEntries)) info.ArgumentList.Add(a);
        info.Environment["HOME"] = home;
        using var process = Process.Start(info);
        // stderr is read asynchronously while stdout is read to the end. Reading both
        // synchronously could hang once the child fills the pipe nobody is reading.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        // Capped at 120 s. A run that never ends fails here instead of hanging the suite.
        Assert.True(process.WaitForExit(120_000), "the start didn't end");
        // stderr is appended after stdout rather than interleaved, so the order of lines between
        // the two streams is lost.
        return (process.ExitCode, output + error.Result, home);
    }

    [Fact]
    public void selfTestsPassThroughTheStart() {
        var (code, output, _) = start("-- run_tests");
        Assert.True(code == 0, output);
        Assert.Contains("all tests passed successfully!", output);
    }

    // The main menu's New Game builds the world's chunks; once awake the player walks forward, and the escape menu's
    // save holds where the walk ended.
    [Fact]
    public void newGameFromTheMainMenuLetsThePlayerWalk() {
        var (code, output, home) = start("",
            "wait 5", "screen", "click newGame", "wait 10",
            "key Space", "wait 5",   // wakes up
            "hold W 60", "wait 61",  // one second forward
            "key Escape", "wait 3", "click save", "wait 5", "click Quit to Desktop", "wait 5");
        Assert.True(code == 0, output);
        Assert.Contains("New Game", output);

        string save = Path.Join(home, "Documents", "PipeGame", "Saves", "save0001.bin");
        Assert.True(File.Exists(save), output);
        // The save is read in this test process, so the prototypes are set up here too.
        SystemInit.init();
        var world = new World();
        world.load(File.ReadAllBytes(save), false);
        PlayerData player = world.data.players.get(0);
        // from the spawn point (0, 0, -15), facing +z, at 9 m/s
        Assert.InRange(player.position.z, -15f + 8f, -15f + 9.5f);
        Assert.InRange(player.position.x, -0.1f, 0.1f);
        Assert.InRange(player.position.y, -0.05f, 0.1f);
    }
}
