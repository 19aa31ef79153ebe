/*
 * Holds state that outlives scene loads. A single persistent instance, created by init, keeps the
 * settings, the session log, the Steam identity and the requested game state. Each goTo method
 * sets that state, stores a callback that creates level chunks, then loads a scene. When the new
 * scene's bootstrap calls sceneAwake, the callback runs createGame, and the new PiperGame reads
 * gameState, serverAddress and the other fields in its init and Start. Command-line arguments
 * after "--" can instead run tests or padding inspection and then end the process.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.Profiling;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Read by PiperGame to choose between main menu mode, loading, joining and replay playback.
/// </summary>
public enum GameState { MainMenu, Local, LocalLoad, Join, PostGame, PlayReplay }

public class PiperMain : MonoBehaviour
{
    public static PiperMain p;
    public string serverAddress = null;
    public string replayToUse;
    public string saveFileOverride = null;
    public bool migrateOnLoad = false;
    public bool recordCamera = false;
    public float replayRate;
    public int cutsceneIndexOnLoad = -1;
    public GameState gameState = GameState.MainMenu;
    /// <summary>
    /// Set and cleared by PiperGame itself, in init and doDestroy.
    /// </summary>
    public PiperGame game = null;
    public PostGameStats postGameStats;
    public Settings settings = null;
    public SessionActivityLog sessionActivity;

    public string steamPlayerName = null;
    Steamworks.Callback<Steamworks.GameRichPresenceJoinRequested_t> steamJoinRequestedCallbackObject;
    
    /// <summary>
    /// One-shot: sceneAwake runs it and clears it after the next scene load.
    /// </summary>
    Action sceneReloadCallback = null;
    /// <summary>
    /// Resources paths that createGame instantiates.
    /// </summary>
    string[] mainMenuChunk = new string[] { "LevelChunks/MainMenuRoom" };
    string[] mainWorldChunks = new string[] { 
        "LevelChunks/Storage",
        "LevelChunks/Lobby", 
        "LevelChunks/DecontamHab",
        "LevelChunks/SpawnArea",
        "LevelChunks/TutorialRooms",
        "LevelChunks/Fabrication", 
        "LevelChunks/Core",
    };

    public void init()
    {
        ErrorHandler.setup();

        // has to be called pretty early else the first tween will create that buffer
        DOTween.SetTweensCapacity(2500, 250); // default is 200 and 50.

        // Plain logs and warnings are written without stack traces; errors keep theirs.
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);

        Debug.Log("Piperspace::PiperMain::init");
        // Only one instance may exist; DontDestroyOnLoad keeps it alive across the scene loads
        // that the goTo methods trigger.
        SUtil.ReleaseAssert(p == null);
        p = this;
        DontDestroyOnLoad(gameObject);

        // Runs before any system is set up, so a mismatched tick rate or struct size stops
        // startup.
        doAsserts();

        SystemInit.init();

        settings = new Settings();
        settings.load();
        if (!string.IsNullOrEmpty(settings.hudSkin)) {
            UiSkins.SetSkin(UiSurface.Hud, UiSkins.Load(UiSurface.Hud, settings.hudSkin));
        }
        sessionActivity = new SessionActivityLog();
        Profiler.maxUsedMemory = int.MaxValue;

        ApplyDisplaySettings();

        serverAddress = "";
        recordCamera = false;
        // Starting in LoadingScene shows the main menu; any other scene starts straight into local
        // play with that scene's own level.
        gameState = SceneManager.GetActiveScene().name == "LoadingScene" ? GameState.MainMenu : GameState.Local;

        // Steam is skipped when disabled in settings; the Steam calls below check
        // SteamManagerStatic.initialized first.
        if (!settings.disableSteam)
        {
            SteamManagerStatic.tryInitialize();
        }

        GNSNetworkBackend.init();

        if (SteamManagerStatic.initialized)
        {
            steamJoinRequestedCallbackObject = Callback<GameRichPresenceJoinRequested_t>.Create(steamJoinRequestedCallback);

            // Prepare rich presence.
            var name = SteamFriends.GetPersonaName();
            var steamId = SteamUser.GetSteamID();

            steamPlayerName = name;

            Debug.Log($"Steam name: {name}, SteamID: {steamId}");
        }

        // Parse args
        const string argSeparator = "--";
        string runMode = "run_game";
        string[] customArgs = Array.Empty<string>();
        
        var args = Environment.GetCommandLineArgs();
        for (int i = 0;i < args.Length; ++i)
        {
            if (args[i] == argSeparator)
            {
                runMode = args[i + 1];
                customArgs = args.TakeLast(args.Length - i - 2).ToArray();
                break;
            }
        }

        if (runMode == "run_game")
        {
            // The main menu gets its room chunk; local play adds no chunks.
            createGame(gameState == GameState.MainMenu ? mainMenuChunk : new string[]{}); // create main menu or game.

            // Check for steam connection
            if (SteamManagerStatic.initialized)
            {
                // A +connect entry in Steam's launch command line goes straight to joining the
                // address that follows it.
                SteamApps.GetLaunchCommandLine(out string cmdLine, 8192);
                Debug.Log($"Steam command line: {cmdLine}");
                var argsList = cmdLine.Split(' ');
                for (int i = 0;i < argsList.Length; ++i)
                {
                    if (argsList[i] == "+connect")
                    {
                        goToJoinGame(argsList[i + 1]);
                        break;
                    }
                }
            }
        }
        else
        {
            // Test and inspection modes build a game without level chunks, then end the process
            // with exit code 0; an unknown mode throws first.
            createGame(new string[]{}, spawnProps: true);

            if (runMode == "run_tests")
            {
                Tests.testsMain();
            }
            else if (runMode == "inspect_padding")
            {
                InspectPaddingMain.inspectPaddingMain();
            }
            else
            {
                throw new Exception("bad args");
            }

            Debug.Log("EXIT SUCCESS");
            NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 0);
        }
    }

    public void ApplyDisplaySettings()
    {
        QualitySettings.vSyncCount = settings.vsyncEnabled ? 1 : 0;
        // -1 keeps Unity's default rate; a target frame rate applies only when vsync is off and
        // limiting is on.
        Application.targetFrameRate = !settings.vsyncEnabled && settings.limitFramerate ? settings.targetFramerate : -1;
        AudioListener.volume = settings.masterVolume;
        float a = settings.ambientBrightness;
        RenderSettings.ambientLight = new Color(a, a, a);
    }

    /// <summary>
    /// Called by each scene's PiperMainMaker in Awake: reapplies display settings and runs any
    /// pending scene callback once.
    /// </summary>
    public void sceneAwake() {
        ApplyDisplaySettings();
        if (sceneReloadCallback != null) {
            sceneReloadCallback();
            sceneReloadCallback = null;
        }
    }

    void Update()
    {
        ErrorHandler.update();
    }

    private void OnApplicationQuit()
    {
        sessionActivity?.WriteEvent("QUIT");
    }

    /// <summary>
    /// The game is destroyed first, while Steam is still running, so its rich presence clear
    /// happens before Steam shuts down.
    /// </summary>
    void OnDestroy() {
        game?.doDestroy();
        steamJoinRequestedCallbackObject?.Dispose();
        SteamManagerStatic.tryShutdown();
        NetworkingBackend.gns.cleanup();
        NetworkingBackend.gns = null;
        ErrorHandler.teardown();
    }

    /// <summary>
    /// spawnProps false drops each chunk's Dynamic Objects folder; the load, join and replay paths
    /// pass it.
    /// </summary>
    void createGame(string[] levelChunks, bool spawnProps = true) {
        // Instantiate all level chunks under an inactive gameobject to
        // defer Unity's internal Awake calls until all chunks are created..
        // This ensures chunk interdependencies are resolved after generation.
        var chunksHolderBeforeBridgeBake = new GameObject();
        chunksHolderBeforeBridgeBake.SetActive(false);
        foreach (var levelChunkName in levelChunks)
        {
            var levelChunkObject = Instantiate(Resources.Load<GameObject>(levelChunkName), chunksHolderBeforeBridgeBake.transform);
            if (!spawnProps) {
                var propsFolder = levelChunkObject.transform.Find("Dynamic Objects");
                if (propsFolder != null) {
                    Destroy(propsFolder.gameObject);
                }
            }
        }
        // Iterates backwards because each SetParent removes a child from the holder and shifts the
        // remaining indices. The new parent is the holder's parent, here the scene root, which
        // lets the deferred Awake calls run.
        for (int i = chunksHolderBeforeBridgeBake.transform.childCount - 1; i >= 0 ; i--)
        {
            chunksHolderBeforeBridgeBake.transform.GetChild(i).SetParent(chunksHolderBeforeBridgeBake.transform.parent);
        }
        Destroy(chunksHolderBeforeBridgeBake);
        
        var gameSystemHolder = new GameObject("SystemHolder");
        // PiperGame.init runs straight after AddComponent, so it precedes the component's Start.
        gameSystemHolder.AddComponent<PiperGame>().init();
    }

    public void goToMainMenu() {
        sessionActivity.WriteEvent("RETURN TO MAIN MENU");
        gameState = GameState.MainMenu;
        serverAddress = "";
        recordCamera = false;
        sceneReloadCallback = () => {
            createGame(mainMenuChunk);
        };
        SceneManager.LoadScene("LoadingScene");
    }

    /// <summary>
    /// Stats are captured before the scene load destroys the game; the null callback means no game
    /// is created in the PostGame scene.
    /// </summary>
    public void goToPostGame() {
        sessionActivity.WriteEvent("POST GAME");
        postGameStats = PostGameStats.Capture(game?.world);
        gameState = GameState.PostGame;
        serverAddress = "";
        recordCamera = false;
        sceneReloadCallback = null;
        SceneManager.LoadScene("PostGame");
    }

    /// <summary>
    /// The recordCamera parameter shadows the field, hence this.recordCamera; null chunks mean the
    /// full main world.
    /// </summary>
    public void goToNewGame(string scene = "LoadingScene", string[] chunks = null, int cutsceneIndex = -1, bool recordCamera = false) {
        gameState = GameState.Local;
        serverAddress = "";
        cutsceneIndexOnLoad = cutsceneIndex;
        this.recordCamera = recordCamera;
        if (chunks == null)
        {
            chunks = mainWorldChunks;
        }
        sceneReloadCallback = () => {
            createGame(chunks);
        };
        SceneManager.LoadScene(scene); // handles reinitialization (creating a new game instance).
    }

    /// <summary>
    /// Loading skips the chunks' props. PiperGame.LoadGame consumes saveFileOverride and
    /// migrateOnLoad.
    /// </summary>
    public void goToLoadGame(string saveFile = null, int cutsceneIndex = -1, bool recordCamera = false, bool migrate = false) {
        gameState = GameState.LocalLoad;
        serverAddress = "";
        this.recordCamera = recordCamera;
        replayRate = 1.0f;
        saveFileOverride = saveFile;
        migrateOnLoad = migrate;
        cutsceneIndexOnLoad = cutsceneIndex;

        sceneReloadCallback = () => {
            createGame(mainWorldChunks, spawnProps: false);
        };
        SceneManager.LoadScene("LoadingScene"); // handles reinitialization (creating a new game instance).
    }

    public void goToReplay(string replayFile, float rate, string scene = "LoadingScene") {
        gameState = GameState.PlayReplay;
        serverAddress = "";
        recordCamera = false;
        replayToUse = replayFile;
        replayRate = rate;
        cutsceneIndexOnLoad = -1;

        sceneReloadCallback = () => {
            createGame(mainWorldChunks, spawnProps: false);
        };
        SceneManager.LoadScene(scene); // the replay holds the world: the game loads it in its first tick.
    }

    /// <summary>
    /// Joining also skips props; the Client created in PiperGame.FixedUpdate then connects to this
    /// address.
    /// </summary>
    public void goToJoinGame(string serverAddress) {
        gameState = GameState.Join;
        this.serverAddress = serverAddress;
        cutsceneIndexOnLoad = -1;
        recordCamera = false;
        sceneReloadCallback = () => {
            createGame(mainWorldChunks, spawnProps: false);
        };
        SceneManager.LoadScene("LoadingScene"); // handles reinitialization (creating a new game instance).
    }

    /// <summary>
    /// Steam sends the join target as "+connect X"; the prefix is asserted and stripped, so X
    /// becomes the server address.
    /// </summary>
    void steamJoinRequestedCallback(GameRichPresenceJoinRequested_t data)
    {
        Debug.Log($"Connect request: {data.m_rgchConnect}");
        SUtil.ReleaseAssert(data.m_rgchConnect.StartsWith("+connect "));
        goToJoinGame(data.m_rgchConnect.Substring("+connect ".Length));
    }

    /// <summary>
    /// Requires the fixed timestep to match TICKS_PER_SECOND within 0.001 and pins the unmanaged
    /// sizes of these structs, so any change to them fails at startup.
    /// </summary>
    unsafe void doAsserts() {
        SUtil.ReleaseAssert(Math.Abs(Constants.TICKS_PER_SECOND - 1f / Time.fixedDeltaTime) < 0.001f);
        SUtil.ReleaseAssertEqual(sizeof(PlayerData), 108);
        SUtil.ReleaseAssertEqual(sizeof(BasicPlayerData), 44);
        SUtil.ReleaseAssertEqual(sizeof(ClientToServerPacket), 1328); // bump magic numbers in NetworkingBackend for this to be OK.
        SUtil.ReleaseAssertEqual(sizeof(InputAction), 80);
        SUtil.ReleaseAssert(true);
    }
}
