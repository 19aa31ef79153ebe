using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// The start: does Unity's part. Registers the scene builders, loads LoadingScene and runs the
// player loop until Application.Quit or the frame count, feeding Input from an optional script.
public static class Program
{
    public static int Main(string[] args)
    {
        int frames = -1;
        string inputFile = null;
        for (int i = 0; i < args.Length && args[i] != "--"; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length && int.TryParse(args[i + 1], out frames)) i++;
            else if (args[i] == "--input" && i + 1 < args.Length) inputFile = args[++i];
            else
            {
                Console.Error.WriteLine("usage: Player [--frames N] [--input FILE] [-- run_tests | -- inspect_padding]");
                return 2;
            }
        }
        var script = inputFile == null ? null : new InputScript(File.ReadAllLines(inputFile));

        RegisterScenes();
        return Run("LoadingScene", frames, script);
    }

    // Loads the first scene and runs the player loop until Application.Quit or the frame count; the game's exit code.
    public static int Run(string firstScene, int frames, InputScript script)
    {
        SceneManager.LoadScene(firstScene);
        for (int frame = 0; (frames < 0 || frame < frames) && !PlayerLoopRunner.QuitRequested; frame++)
        {
            script?.BeforeFrame();
            if (PlayerLoopRunner.QuitRequested) break;
            PlayerLoopRunner.RunFrame();
        }
        PlayerLoopRunner.Shutdown();
        Console.Out.Flush();
        return PlayerLoopRunner.ExitCode;
    }

    // One builder for each scene the game loads; they come with the game's scene classes.
    static void RegisterScenes()
    {
        SceneManager.RegisterBuilder("LoadingScene", Scenes.LoadingScene);
        SceneManager.RegisterBuilder("PlayScene", Scenes.PlayScene);
        SceneManager.RegisterBuilder("AnimationTestScene", Scenes.AnimationTestScene);
        SceneManager.RegisterBuilder("PostGame", Scenes.PostGame);
    }
}
