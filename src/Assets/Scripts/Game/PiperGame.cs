/*
 * Runs one game session inside a scene. init builds the world, input, audio and a singleplayer
 * network manager, and registers the object as PiperMain.p.game. Unity's Start then wires up the
 * scene's controller and UI components and queues whatever the persistent game state asks for
 * (join, load or replay). Requests to save, load, host, go singleplayer or connect only set a flag
 * or field, and FixedUpdate carries them out at the start of the next fixed tick, before the
 * network update, menus, syncer and HUD run in a fixed order. The same tick pumps Steam callbacks,
 * refreshes rich presence and writes a timed rotating autosave, and doDestroy tears the session
 * down once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Debug = UnityEngine.Debug;

public class PiperGame : MonoBehaviour
{
    public World world;
    public SystemSync syncer;
    public bool mainMenuMode = false;
    private bool destroyed = false;
    public NetworkManager networkManager;
    public InputActionManager inputActionManager;
    /// <summary>
    /// In replay playback, init sets the override to the spectator id; otherwise the id comes from
    /// settings.
    /// </summary>
    public NetUid playerId => overridePlayerId ?? PiperMain.p.settings.playerId;
    /// <summary>
    /// Prefers the Steam name, then the settings name. With neither, it falls back to "Player N"
    /// from the 1-based slot of playerId, so slot 2 gives "Player 3", and a null world gives
    /// "Player 1".
    /// </summary>
    public string playerName 
    {
        get 
        {
            if (!string.IsNullOrEmpty(PiperMain.p.steamPlayerName))
            {
                return PiperMain.p.steamPlayerName;
            }
            else if (!string.IsNullOrEmpty(PiperMain.p.settings.playerName))
            {
                return PiperMain.p.settings.playerName;
            }
            return $"Player {world?.data.players.indexOf(playerId) + 1 ?? 1}";
        }
    }
    // autosave hack
    bool autoSaveOnThisScene = true;
    /// <summary>
    /// Started in init only outside the main menu, so autosave intervals are measured from a
    /// non-menu session's init; lastAutosaveTimeMs is compared against it.
    /// </summary>
    Stopwatch autosaveStopwatch = new Stopwatch();
    
    [HideInInspector] public GameObject freeListObject;
    [HideInInspector] public GameObject liveListObject;
    [HideInInspector] public FirstPersonController playerObject;
    [HideInInspector] public InteractionModeSelector interactionModeSelector;
    [HideInInspector] public GameHud hud;
    [HideInInspector] public ScreenEffectsController screenEffects;
    [NonSerialized] public DebugMenu debugMenu;
    [NonSerialized] public MainMenu mainMenu;
    [NonSerialized] public EscapeMenu escapeMenu;
    [HideInInspector] public MusicManager musicManager;
    [HideInInspector] public SoundEffectManager soundEffectManager;

    /// <summary>
    /// Set only for replay playback, where the local player is the spectator.
    /// </summary>
    NetUid? overridePlayerId = null;
    long lastAutosaveTimeMs = 0;
    /// <summary>
    /// Autosave file index, cycling 0 to 4, so the same five autosave files are rotated.
    /// </summary>
    int autosaveSlot = 0;
    public ReplayRecorder replayRecorder;

    public CameraPanCutscene cameraPanCutscene;
    /// <summary>
    /// Not allowed on a client. The recorder is built from the current world, so starting it before
    /// a load would record the pre-load world.
    /// </summary>
    public void startRecordingReplay()
    {
        SUtil.ReleaseAssert(networkManager is not Client);
        replayRecorder = new ReplayRecorder(PiperMain.p.game.world);
    }

    public void stopRecordingReplay()
    {
        // Requires an active recording; the recorder is disposed before the reference is cleared.
        replayRecorder.Dispose();
        replayRecorder = null;
    }

    public bool isRecordingReplay()
    {
        return replayRecorder != null;
    }

    /// <summary>
    /// Must run before Start: createGame calls it right after AddComponent, and Start relies on
    /// mainMenuMode and the objects created here. The ReleaseAssert allows only one live game;
    /// doDestroy clears PiperMain.p.game so the next scene's game can register.
    /// </summary>
    public void init() 
    {
        Debug.Log("PiperGame::init");
        SUtil.ReleaseAssert(PiperMain.p.game == null);
        PiperMain.p.game = this;
        SnapPointStore.ResetForNewGame();

        mainMenuMode = PiperMain.p.gameState == GameState.MainMenu;
        if (PiperMain.p.gameState == GameState.PlayReplay) {
            overridePlayerId = Constants.spectatorGuid;
        }

        Debug.Log("player name: " + playerName + ", player id: " + playerId);

        freeListObject = new GameObject();
        freeListObject.name = "FreeList";
        liveListObject = new GameObject();
        liveListObject.name = "LiveList";

        musicManager = new MusicManager();
        soundEffectManager = new SoundEffectManager();

        world = new World();

        inputActionManager = new InputActionManager();

        networkManager = new SingleplayerNetworkManager();
        syncer = new SystemSync(world);

        // Props baked into the loaded scene chunks are moved into the world's systems first; door
        // access levels are recalculated afterwards because they depend on those props.
        syncer.movePropsFromSceneToSystem(world);
        PropLogic.recalculateMaxDoorAccessLevels(world);

        LevelStatsLogger.LogStats(world, "after scene bake");

        if (!mainMenuMode)
        {
            autosaveStopwatch.Start();
        }

        // Autosaving is allowed only in these two scenes.
        autoSaveOnThisScene = SceneManager.GetActiveScene().name == "PlayScene" || SceneManager.GetActiveScene().name == "LoadingScene";

        // Rich presence is set immediately here, and _lastRichPresenceStatus records it so the
        // periodic update does not resend the same text.
        if (SteamManagerStatic.initialized && !mainMenuMode)
        {
            SteamFriends.SetRichPresence("steam_display", "#Status");
            SteamFriends.SetRichPresence("status", "Waking up");
            _lastRichPresenceStatus = "Waking up";
        }

        cameraPanCutscene = new CameraPanCutscene();
    }

    /// <summary>
    /// Each component looked up here must exist in the scene. Most setup is skipped in main menu
    /// mode, but the debug, main and escape menus are always set up.
    /// </summary>
    void Start() {
        playerObject = FindFirstObjectByType<FirstPersonController>();
        SUtil.ReleaseAssert(playerObject != null);
        playerObject.Setup();

        interactionModeSelector = FindFirstObjectByType<InteractionModeSelector>();
        SUtil.ReleaseAssert(interactionModeSelector != null);
        if (!mainMenuMode) interactionModeSelector.setupUi();

        hud = FindFirstObjectByType<GameHud>();
        SUtil.ReleaseAssert(hud != null);
        hud.Setup(mainMenuMode);
        if (!mainMenuMode) gameObject.AddComponent<LocationChangeTracker>().Setup();

        screenEffects = FindFirstObjectByType<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffects != null);
        if (!mainMenuMode)
            screenEffects.Setup();
        
        debugMenu = FindFirstObjectByType<DebugMenu>();
        SUtil.ReleaseAssert(debugMenu != null);
        debugMenu.Setup();
    
        mainMenu = FindFirstObjectByType<MainMenu>();
        SUtil.ReleaseAssert(mainMenu != null);
        mainMenu.Setup();

        escapeMenu = FindFirstObjectByType<EscapeMenu>();
        SUtil.ReleaseAssert(escapeMenu != null);
        escapeMenu.Setup();

        if (mainMenuMode)
            mainMenu.SetMenuState(true);

        // Joining, loading and replaying are only queued here, so they execute in FixedUpdate
        // after every Start has finished.
        if (PiperMain.p.gameState == GameState.Join && PiperMain.p.serverAddress != "") {
            ConnectToAddressDeferred(PiperMain.p.serverAddress);
        }
        else if (PiperMain.p.gameState == GameState.LocalLoad) {
            LoadGameDeferred();
        }
        else if (PiperMain.p.gameState == GameState.PlayReplay) {
            loadReplayQueued = true;
        }
        // For LocalLoad, recording starts in FixedUpdate after LoadGame instead, so it captures
        // the loaded world.
        if (PiperMain.p.recordCamera && !loadGameQueued) startRecordingReplay();

        if (PiperMain.p.cutsceneIndexOnLoad > -1) {
            // need to defer this because so many systems load in Start.
            cutsceneIndexToUse = PiperMain.p.cutsceneIndexOnLoad;
        }
    }

    string _lastRichPresenceStatus = null;
    int _richPresenceUpdateCountdown = 0;
    /// <summary>
    /// Picks the first status that applies, in the order menu, substrate available, halted,
    /// countdown text. It calls Steam only when the text differs from the last one sent.
    /// </summary>
    void UpdateRichPresenceStatus()
    {
        string status;
        if (mainMenuMode)
        {
            status = "In menus";
        }
        else
        {
            if (PropLogic.getAvailableSubstrates(world) > 0)
            {
                status = "Substrate ready";
            }
            else if (PropLogic.IsSubstrateHalted(world))
            {
                status = "Substrate HALTED";
            }
            else
            {
                double sec = PropLogic.GetSecondsUntilNextSubstrate(world);
                status = Utils.FormatSubstrateRichPresenceStatus(sec);
            }
        }
        if (status == _lastRichPresenceStatus)
        {
            return;
        }
        _lastRichPresenceStatus = status;
        SteamFriends.SetRichPresence("steam_display", "#Status");
        SteamFriends.SetRichPresence("status", status);
    }

    /// <summary>
    /// Idempotent: the destroyed flag turns a second call, from either OnDestroy or
    /// PiperMain.OnDestroy, into a no-op. Passing null clears both rich presence keys, and clearing
    /// PiperMain.p.game lets a later init pass its assert.
    /// </summary>
    public void doDestroy()
    {
        if (destroyed)
        {
            return;
        }
        SUtil.ReleaseAssert(!destroyed);
        networkManager?.Dispose();
        replayRecorder?.Dispose();
        replayRecorder = null;

        if (SteamManagerStatic.initialized)
        {
            SteamFriends.SetRichPresence("steam_display", null);
            SteamFriends.SetRichPresence("status", null);
        }
        PiperMain.p.sessionActivity?.CloseSegment();

        PiperMain.p.game = null;
        destroyed = true;
    }

    void OnDestroy()
    {
        doDestroy();
    }

    /// <summary>
    /// Returns false while a join is requested but the deferred connect has not yet replaced the
    /// manager with a Client, and while a Client has not loaded its world. Singleplayer and server
    /// are ready at once.
    /// </summary>
    public bool isNetworkReady()
    {
        if (networkManager is not Client && PiperMain.p.gameState == GameState.Join && PiperMain.p.serverAddress != "") {
            // wait till client deferred connect request
            return false;
        }
        if (networkManager is Client client && !client.hasLoadedWorld()) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Input is accumulated every frame here; InputFixed.update runs once per fixed tick at the end
    /// of FixedUpdate.
    /// </summary>
    void Update() {
        InputFixed.accumulateUpdate();
        cameraPanCutscene.update();
    }
    /// <summary>
    /// Queued actions run first and in this order, so a save and a load queued for the same tick
    /// save the old world before loading.
    /// </summary>
    void FixedUpdate() {
        if (saveGameQueued) {
            SaveGame(saveFileSuffix);
            saveGameQueued = false;
            saveFileSuffix = "";
            // The callback runs only after the file is written, and is cleared so it fires once.
            saveCompletedCallback?.Invoke();
            saveCompletedCallback = null;
        }
        if (loadGameQueued) {
            LoadGame();
            loadGameQueued = false;
            if (PiperMain.p.recordCamera) startRecordingReplay(); // from the loaded world
        }
        // Snap points load once per session, outside the main menu and replays, and only after any
        // pending LoadGame has run.
        if (!mainMenuMode && !snapPointsLoaded && !loadGameQueued && PiperMain.p.gameState != GameState.PlayReplay) {
            SnapPointStore.Load();
            snapPointsLoaded = true;
        }
        if (loadReplayQueued) {
            LoadReplay();
            loadReplayQueued = false;
        }
        if (hostGameQueued) 
        {
            StartHosting();
            hostGameQueued = false;
        }
        if (goSingleplayerQueued)
        {
            GoSingleplayer();
            goSingleplayerQueued = false;
        }
        if (!string.IsNullOrEmpty(connectGameAddressQueued)) {
            ConnectToAddress(connectGameAddressQueued);
            connectGameAddressQueued = null;
        }
        // Steam and GNS backend callbacks are pumped every fixed tick, before the network manager
        // updates.
        if (SteamManagerStatic.initialized)
        {
            SteamAPI.RunCallbacks();
        }
        NetworkingBackend.gns.runCallbacks();
        
        if (cutsceneIndexToUse != -1) {
            // This cutscene path must be globally deterministic if we're in MP.
            // So for load game, take the cutscene index.
            cameraPanCutscene.requestStart(cutsceneIndexToUse);
            // -1 means no cutscene is pending; resetting it makes the request one-shot.
            cutsceneIndexToUse = -1;
        }
        cameraPanCutscene.fixedUpdate();

        networkManager.update(world, inputActionManager);
        
        if (SteamManagerStatic.initialized)
        {
            // Counts down fixed ticks, so rich presence is recomputed once every 300 ticks rather
            // than every tick.
            _richPresenceUpdateCountdown--;
            if (_richPresenceUpdateCountdown <= 0)
            {
                _richPresenceUpdateCountdown = 60 * 5;
                UpdateRichPresenceStatus();
            }
        }

        if (!mainMenuMode)
        {
            debugMenu.doUpdate();
        }
        if (!mainMenuMode)
        {
            escapeMenu.doUpdate();
        }
        if (mainMenuMode)
        {
            mainMenu.doUpdate();
        }
        syncer.sync();
        if (!mainMenuMode)
        {
            playerObject.updateRaycast();
        }
        if (!mainMenuMode)
        {
            interactionModeSelector.doUpdate();
        }
        if (!mainMenuMode) PiperMain.p.sessionActivity.Tick(interactionModeSelector.CurrentMode, playerObject.transform.position);
        if (!mainMenuMode)
        {
            hud.doUpdate();
        }
        if (!mainMenuMode)
        {
            screenEffects.doUpdate();
        }
        
        musicManager.doUpdate();
        soundEffectManager.doUpdate();
        
        InputFixed.update();

        // Autosaves once more than 180000 ms (3 minutes) of stopwatch time have passed since the
        // last autosave or load, but not during a camera cutscene or once the end sequence has
        // started.
        if (autoSaveOnThisScene && !cameraPanCutscene.isPlaying && !world.data.goalData.endSequenceStarted && autosaveStopwatch.ElapsedMilliseconds - lastAutosaveTimeMs > 3 * 60 * 1000)
        {
            // Slots rotate from autosave0.bin to autosave4.bin, so the sixth autosave overwrites
            // autosave0.bin.
            string filename = System.IO.Path.Join(Constants.saveGameFolder, $"autosave{autosaveSlot}.bin");
            Debug.Log($"Autosaving to {filename}");
            Directory.CreateDirectory(Constants.saveGameFolder);
            // pipeMetres is refreshed before serializing so the save carries the current value.
            world.data.pipeMetres = Mathf.FloorToInt(LevelStatsLogger.CalculatePipeMetres(world));
            File.WriteAllBytes(filename, world.save());
            PiperMain.p.sessionActivity.WriteSave(Path.GetFileName(filename));

            SnapPointStore.Save();
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            autosaveSlot = (autosaveSlot + 1) % 5; // cycle through 0-4
        }
    }
    string connectGameAddressQueued = null;
    /// <summary>
    /// Only stores the address; the connection is made in the next FixedUpdate.
    /// </summary>
    public void ConnectToAddressDeferred(string addr) {
        connectGameAddressQueued = addr;
    }
    
    /// <summary>
    /// Saves the address as lastServerAddress, flags the world to reset its syncer on the next
    /// load, and disposes the old manager before creating the Client.
    /// </summary>
    void ConnectToAddress(string addr) {
        PiperMain.p.settings.lastServerAddress = addr;
        PiperMain.p.settings.save();

        world.resetSyncerOnNextLoad = true;

        networkManager.Dispose();
        networkManager = new Client(addr);
    }

    bool goSingleplayerQueued = false;
    public void GoSingleplayerDeferred()
    {
        goSingleplayerQueued = true;
    }

    /// <summary>
    /// Like StartHosting, this disposes the current manager before replacing it, so the old one is
    /// released before the new one starts.
    /// </summary>
    void GoSingleplayer()
    {
        networkManager.Dispose();
        networkManager = new SingleplayerNetworkManager();
    }

    bool hostGameQueued = false;
    public void StartHostingDeferred() {
        hostGameQueued = true;
    }
    
    void StartHosting() {
        networkManager.Dispose();
        networkManager = new Server();
    }

    bool loadGameQueued = false;
    public void LoadGameDeferred() {
        loadGameQueued = true;
    }

    /// <summary>
    /// Chooses the file in this order: a fully qualified override as given, a relative override
    /// under the save folder, or else the newest file in the save folder by last write time, which
    /// can be an autosave. An empty or missing folder makes GetFiles or First throw, which leaves
    /// saveFilename null.
    /// </summary>
    void LoadGame() {
        string saveFilename = null;
        try {
            if (PiperMain.p.saveFileOverride != null) {
                if (Path.IsPathFullyQualified(PiperMain.p.saveFileOverride)) {
                    saveFilename = PiperMain.p.saveFileOverride;
                } else {
                    saveFilename = Path.Join(Constants.saveGameFolder, PiperMain.p.saveFileOverride);
                }
            } else {
                var dirInfo = new DirectoryInfo(Constants.saveGameFolder);
                FileInfo latestFile = dirInfo.GetFiles()
                    .OrderByDescending(info => info.LastWriteTime)
                    .First();
                saveFilename = latestFile.FullName;
            }
        } catch (Exception) {
            // ok, file probably doesnt exist
        }

        // The override and migrate flags live on the persistent PiperMain, so they are cleared
        // here to apply to this load only.
        PiperMain.p.saveFileOverride = null; // consume it if we had one.
        var doMigrate = PiperMain.p.migrateOnLoad;
        PiperMain.p.migrateOnLoad = false;

        if (saveFilename != null) {
            Debug.Log($"Loading save file {saveFilename}");
            PiperMain.p.sessionActivity.WriteLoad(Path.GetFileName(saveFilename));
            var data = File.ReadAllBytes(saveFilename);
            // Order matters: the syncer reset flag is set before load, duplicate props are removed
            // after it, and the after-load hooks then see the cleaned world.
            world.resetSyncerOnNextLoad = true;
            world.load(data, doMigrate);
            SystemSync.removeDuplicateProps(world);
            IAfterWorldLoad.RunAll(world);
            // Writes the migrated world next to the source file, so save0003.bin becomes
            // save0003__migrated.bin; the source file is left untouched.
            if (doMigrate)
            {
                string migratedSaveFilename = Path.Combine(
                    Path.GetDirectoryName(saveFilename),
                    Path.GetFileNameWithoutExtension(saveFilename) + "__migrated" + Path.GetExtension(saveFilename));
                File.WriteAllBytes(migratedSaveFilename, world.save());
                Debug.Log($"SaveMigration: wrote migrated save to {migratedSaveFilename}");
            }

            world.data.dirty = true; // force a resave if the user quits immediately with a B command.

            LevelStatsLogger.LogStats(world, "on load");

            // Moves the controller to the saved position of the slot whose id matches playerId. If
            // no slot matches, slot 0 is used when it is occupied.
            var playerMoved = false;
            for (int playerIndex = 0; playerIndex < Constants.MAX_PLAYER_COUNT; ++playerIndex) {
                var plData = world.data.players.get(playerIndex);
                if (plData.id == playerId) {
                    playerObject.setPosition(plData.position, plData.rotation);
                    playerMoved = true;
                    break;
                }
            }
            if (!playerMoved) {
                // Supports legacy singleplayer saves with a 1 player world.
                var plData = world.data.players.get(0);
                if (plData.id != NetUid.Empty) {
                    playerObject.setPosition(plData.position, plData.rotation);
                }
            }
            // Restarts the autosave interval from the load, so no autosave fires right after
            // loading.
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            // currentTick divided by TICKS_PER_SECOND gives the playtime in seconds.
            Debug.Log("Current playtime on save: " + Utils.formatSecondsAsTime(world.data.currentTick / Constants.TICKS_PER_SECOND));
        } else {
            Debug.Log("Cannot load save file, no saves available");
        }

        // Start has already copied this index into cutsceneIndexToUse, so the persistent request
        // is cleared.
        PiperMain.p.cutsceneIndexOnLoad = -1;
    }

    bool loadReplayQueued = false;
    /// <summary>
    /// Looks in the replays folder for a file named exactly replayToUse and uses its full path; if
    /// none matches, the raw replayToUse value is kept. Playback runs through the singleplayer
    /// manager at replayRate.
    /// </summary>
    void LoadReplay() {
        string replayFilename = PiperMain.p.replayToUse;
        try {
            var dirInfo = new DirectoryInfo(Constants.replaysFolder);
            FileInfo latestFile = dirInfo.GetFiles()
                .First(f => f.Name == PiperMain.p.replayToUse);
            replayFilename = latestFile.FullName;
        } catch (Exception) {
            // ok, file probably doesnt exist
        }

        if (replayFilename != null) {
            Debug.Log($"Loading save from replay file {replayFilename}");
            (networkManager as SingleplayerNetworkManager).startPlayingReplay(replayFilename);
            (networkManager as SingleplayerNetworkManager).updateRate = PiperMain.p.replayRate;

            world.resetSyncerOnNextLoad = true;

            world.data.dirty = true; // forces autosave

            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            Debug.Log("Current playtime on save: " + Utils.formatSecondsAsTime(world.data.currentTick / Constants.TICKS_PER_SECOND));
        } else {
            Debug.Log("Cannot load save file, no saves available");
        }
    }

    bool saveGameQueued = false;
    System.Action saveCompletedCallback = null;
    /// <summary>
    /// Only one save can be pending: a second call before the next fixed tick replaces the callback
    /// and the suffix.
    /// </summary>
    public void SaveGameDeferred(System.Action onCompleted = null, string fileSuffix = "") {
        saveGameQueued = true;
        saveCompletedCallback = onCompleted;
        saveFileSuffix = fileSuffix;
    }

    String saveFileSuffix = "";
    /// <summary>
    /// Numbers the new save one past the highest number found in save????*.bin names, reading
    /// characters 4 to 7. With save0003.bin and save0007_x.bin present, the next file is save0008
    /// plus the suffix; with none, it is save0001.
    /// </summary>
    void SaveGame(string fileSuffix) {
        Directory.CreateDirectory(Constants.saveGameFolder);

        // Keep this naming for compatibility
        var largestSavedNumber = 1;
        foreach (string file in Directory.GetFiles(Constants.saveGameFolder, "save????*.bin"))
        {
            var name = Path.GetFileNameWithoutExtension(file);
            // Guards Substring(4, 4), which needs at least eight characters.
            if (name.Length < 8)
                continue;

            if (int.TryParse(name.Substring(4, 4), out var num))
            {
                if (num >= largestSavedNumber)
                    largestSavedNumber = num + 1;
            }
        }

        var filename = Path.Join(Constants.saveGameFolder, $"save{largestSavedNumber:D4}{fileSuffix}.bin");

        Debug.Log($"Saving to {filename}");
        world.data.pipeMetres = Mathf.FloorToInt(LevelStatsLogger.CalculatePipeMetres(world));
        File.WriteAllBytes(filename, world.save());
        PiperMain.p.sessionActivity.WriteSave(Path.GetFileName(filename));
        SnapPointStore.Save();
    }

    bool snapPointsLoaded = false;

    /// <summary>
    /// Returns 0 unless this session is hosting.
    /// </summary>
    public int ConnectedClientCount()
    {
        return (networkManager as Server)?.connectedClientCount ?? 0;
    }

    /// <summary>
    /// Counts player slots that are neither empty nor the replay spectator.
    /// </summary>
    public int ActivePlayerCount()
    {
        var result = 0;
        for (int plIndex = 0; plIndex < Constants.MAX_PLAYER_COUNT; ++plIndex)
        {
            var pl = world.data.players.get(plIndex);
            if (!pl.id.Equals(NetUid.Empty) && !pl.id.Equals(Constants.spectatorGuid))
            {
                result++;
            }
        }
        return result;
    }

    public bool IsSinglePlayer()
    {
        return networkManager is SingleplayerNetworkManager;
    }
    public bool IsHostingMP()
    {
        return networkManager is Server;
    }
    public bool IsClientInMP()
    {
        return networkManager is Client;
    }

    /// <summary>
    /// -1 means no cutscene is pending. Start sets it from cutsceneIndexOnLoad, and FixedUpdate
    /// starts the cutscene and clears it.
    /// </summary>
    int cutsceneIndexToUse = -1;
}
