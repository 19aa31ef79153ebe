/*
 * Builds and runs an in-game debug menu: BuildInto lays out a two-column UI Toolkit tree of
 * buttons, toggles, dropdowns and scroll lists that change game state reached through PiperMain.p.
 * The menu starts hidden; doUpdate, called from outside each frame, flips it on F1 through
 * SetMenuState, which also rebuilds the research, cutscene, replay and level chunk lists from
 * current state. The two inventory buttons queue their work in a callback list that doUpdate
 * drains, while the other controls act inside the click. When Configure supplies a root, the menu
 * runs as an inert preview: Awake creates no panel and clicks report the button label instead of
 * acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

public class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Root the menu was built into by BuildInto, either the preview root or the panel's content
    /// element.
    /// </summary>
    private VisualElement uiRoot;
    /// <summary>
    /// Work queued by the inventory buttons; doUpdate runs every entry and then empties the list,
    /// so a click takes effect on the next doUpdate rather than inside the UI event.
    /// </summary>
    private List<Action> callbacks = new List<Action>();
    /// <summary>
    /// Tracks visibility as set by SetMenuState; ShowForTest shows the container without changing
    /// it, so doUpdate still treats the menu as closed then.
    /// </summary>
    private bool menuOpen = false;
    /// <summary>
    /// Outer element holding both columns; its display style is what shows or hides the whole menu.
    /// </summary>
    private VisualElement container;
    private VisualElement rightContainer;
    private VisualElement leftContainer;
    // Parallel to the dropdown choices: index i holds the ResearchId shown at that position
    private List<ResearchId> researchDropdownIds = new List<ResearchId>();
    private DropdownField researchNodeDropdown;
    private Button noclipButton;
    // Parallel lists: index i holds the LevelChunk and its dropdown display name
    private List<LevelChunk> levelChunkDropdownChunks = new List<LevelChunk>();
    private DropdownField levelChunkDropdown;
    /// <summary>
    /// Multiplier applied to each replay speed button; the speed text field keeps it in step,
    /// falling back to 1 on empty input.
    /// </summary>
    float replaySpeed = 1;
    /// <summary>
    /// Scene name handed to goToReplay for every replay button.
    /// </summary>
    string replaySceneName = "LoadingScene";
    /// <summary>
    /// Set by the record toggle and read when a cutscene button is clicked, so the toggle's state
    /// at click time is what counts.
    /// </summary>
    bool startRecordingOnLoad = false;

    // Standalone-preview mode: when set by Configure, Awake skips its own panel creation and
    // Setup builds into the supplied root.
    private UiPanel panel;
    /// <summary>
    /// Non-null only after Configure with a root; that alone decides inert mode.
    /// </summary>
    private VisualElement standaloneRoot;
    /// <summary>
    /// Receives the clicked button's label in inert mode; may be null, in which case inert clicks
    /// do nothing.
    /// </summary>
    private Action<string> onInertClick;

    /// <summary>
    /// Must run before Awake for the preview to skip panel creation, because Awake checks inert
    /// only once, and before Setup so BuildInto targets the given root.
    /// </summary>
    public void Configure(VisualElement root, Action<string> inertClickCallback = null)
    {
        standaloneRoot = root;
        onInertClick = inertClickCallback;
    }

    // True in standalone preview mode; callbacks are suppressed and button clicks are
    // forwarded to onInertClick with the button's label.
    private bool inert => standaloneRoot != null;

    /// <summary>
    /// Outside preview mode this creates the screen panel from the ScreenUIHolder on the same
    /// GameObject and registers it as the debug menu surface; Setup later needs panel to exist.
    /// </summary>
    private void Awake()
    {
        if (inert)
        {
            return;
        }
        panel = UiPanel.Create(transform, "DebugMenuPanel", GetComponent<ScreenUIHolder>().panelSettings, 10);
        UiSkins.Register(UiSurface.DebugMenu, panel);
    }

    public void Setup()
    {
        // Must be called before ShowForTest, SetMenuState or doUpdate, since those use container,
        // the dropdowns and the noclip button that only BuildInto creates.
        BuildInto(standaloneRoot ?? panel.content);
    }

    // PlayTest helper: show the menu without the toggle
    public void ShowForTest()
    {
        // Repeats the list refreshes that SetMenuState performs on open, but skips menuOpen, the
        // session activity call and the controller's menu state.
        container.style.display = DisplayStyle.Flex;
        RefreshResearchNodeDropdown();
        SetUpCutsceneList();
        SetUpReplayList();
        RefreshLevelChunkDropdown();
    }

    // Registers a click handler, or routes through the preview callback when inert.
    private void Click(Button button, EventCallback<MouseUpEvent> callback)
    {
        // Handlers fire on mouse-up; the button is captured so the label is read at click time,
        // for example a toggled tech button reports its current text.
        button.RegisterCallback(new EventCallback<MouseUpEvent>((evt) => {
            if (!inert) { callback(evt); return; }
            // An empty text falls back to the element name, so the noclip button, which has no
            // text until doUpdate runs with the menu open, reports "noclip".
            onInertClick?.Invoke(string.IsNullOrEmpty(button.text) ? button.name : button.text);
        }));
    }

    /// <summary>
    /// Creates every control once; lists that depend on scene or save state are left empty here and
    /// filled by the refresh methods when the menu opens.
    /// </summary>
    private void BuildInto(VisualElement root)
    {
        uiRoot = root;
        container = new VisualElement();
        uiRoot.Add(container);

        container.AddToClassList("menu");
        container.AddToClassList("debug");

        rightContainer = new VisualElement();
        leftContainer = new VisualElement();
        container.Add(leftContainer);
        container.Add(rightContainer);

        rightContainer.AddToClassList("column");
        leftContainer.AddToClassList("column");

        // Give items button
        var itemButton = new Button() { name = "give_items", text="Give Items" };
        // The click handler adds a job to callbacks instead of editing the inventory at once;
        // doUpdate runs it later.
        var itemButton2 = itemButton;
        Click(itemButton2, (evt) => {
            callbacks.Add(() => {
                // Skips the None and MAX_VALUE enum entries and sets every other item type to a
                // count of 9001, marking it as seen.
                foreach(InventoryItemPrototypeId itemType in Enum.GetValues(typeof(InventoryItemPrototypeId)))
                {
                    switch (itemType)
                    {
                        case InventoryItemPrototypeId.None:
                            break;
                        case InventoryItemPrototypeId.MAX_VALUE:
                            break;
                        default:
                            PiperMain.p.game.world.data.inventory.setCount(itemType, 9001);
                            PiperMain.p.game.world.data.inventory.setSeen(itemType, true);
                            break;
                    }
                }
            });
        });
        leftContainer.Add(itemButton2);

        // Clear inventory button
        var clearInventoryButton = new Button() { name = "give_items", text="Clear Inv" };
        // Mirror of the give-items job: zeroes every real item type, marks it unseen, then asks
        // the GameHud to reset its inventory display after the loop.
        var inventoryButton3 = clearInventoryButton;
        Click(inventoryButton3, (evt) => {
            callbacks.Add(() => {
                foreach (InventoryItemPrototypeId itemType in Enum.GetValues(typeof(InventoryItemPrototypeId)))
                {
                    switch (itemType)
                    {
                        case InventoryItemPrototypeId.None:
                            break;
                        case InventoryItemPrototypeId.MAX_VALUE:
                            break;
                        default:
                            PiperMain.p.game.world.data.inventory.setCount(itemType, 0);
                            PiperMain.p.game.world.data.inventory.setSeen(itemType, false);
                            break;
                    }
                }
                FindObjectOfType<GameHud>().ResetInventoryDisplay();
            });
        });
        leftContainer.Add(inventoryButton3);

        // Noclip button
        this.noclipButton = new Button() { name = "noclip", text="" };
        Click(noclipButton, (evt) => {
            FirstPersonController playerObject = PiperMain.p.game.playerObject;
            // Flips the flag on the player controller directly; the label catches up on the next
            // doUpdate.
            playerObject.noclip = !playerObject.noclip;
        });
        leftContainer.Add(this.noclipButton);

        // Toggle all techs button
        var allTech = new Button() { name = "unlockTechs", text = $"Toggle All Techs {PiperMain.p.game.world.data.goalData.debugTechCheat}" };
        Click(allTech, (evt) => {
            PiperMain.p.game.world.data.goalData.debugTechCheat = !PiperMain.p.game.world.data.goalData.debugTechCheat;
            allTech.text = $"Toggle All Techs {PiperMain.p.game.world.data.goalData.debugTechCheat}";
        });
        leftContainer.Add(allTech);

        // Toggle all access button
        var allAccess = new Button() { name = "unlockAccess", text = $"Toggle All Access {PiperMain.p.game.world.data.goalData.debugAccessCheat}" };
        Click(allAccess, (evt) => {
            PiperMain.p.game.world.data.goalData.debugAccessCheat = !PiperMain.p.game.world.data.goalData.debugAccessCheat;
            allAccess.text = $"Toggle All Access {PiperMain.p.game.world.data.goalData.debugAccessCheat}";
        });
        leftContainer.Add(allAccess);

        // Toggle UI button
        var toggleUi = new Button() { name = "toggleUi", text = $"Toggle ui: {FindObjectOfType<GameHud>().visible}" };
        Click(toggleUi, (evt) => {
            FindObjectOfType<GameHud>().toggleHud();
            toggleUi.text = $"Toggle ui: {FindObjectOfType<GameHud>().visible}";
        });
        leftContainer.Add(toggleUi);

        var finishSubstrateButton = new Button() { name = "finishSubstrateButton", text = "Finish Substrate"};
        Click(finishSubstrateButton, (evt) => {
            // Writes a fixed value of 1000 into the research points produced, rather than adding
            // to it.
            PiperMain.p.game.world.data.goalData.researchPointsProduced = 1000;
        });
        leftContainer.Add(finishSubstrateButton);

        var demoButton = new Button() { name = "demoScene", text = "Demo Scene"};
        Click(demoButton, (evt) => {
            // Starts a new game in AnimationTestScene with an empty argument array, cutscene index
            // -1 and recording off.
            PiperMain.p.goToNewGame("AnimationTestScene", new string[0], -1, false);
        });
        leftContainer.Add(demoButton);

        var replayHeading = new Label() { name = "replayheading", text = "Load Replay"};
        rightContainer.Add(replayHeading);
        replayHeading.AddToClassList("heading");
        var replays = new ScrollView(ScrollViewMode.Vertical) { name="replays" };
        replays.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        replays.AddToClassList("debug-scroll-list");
        rightContainer.Add(replays);
        // The menu starts hidden; SetMenuState or ShowForTest makes it visible.
        container.style.display = DisplayStyle.None;

        var speed = new TextField() { name= "speed", value=replaySpeed.ToString() };
        speed.RegisterCallback<ChangeEvent<string>>((evt) => { 
            if (evt.newValue == null || evt.newValue == "")
            {
                replaySpeed = 1;
            }
            else
            {
                // Non-numeric text makes float.Parse throw inside the handler, leaving replaySpeed
                // at its previous value.
                replaySpeed = float.Parse(evt.newValue);
            }
        });
        rightContainer.Add(speed);

        var recordToggle = new Toggle() { name = "record-toggle", text = "Start recording on load" };
        recordToggle.value = false;
        recordToggle.RegisterCallback<ChangeEvent<bool>>((evt) => {
            startRecordingOnLoad = evt.newValue;
        });
        rightContainer.Add(recordToggle);

        var cutsceneHeading = new Label() { name = "cutsceneheading", text = "Cutscene From Save" };
        rightContainer.Add(cutsceneHeading);
        cutsceneHeading.AddToClassList("heading");
        var cutscenes = new ScrollView(ScrollViewMode.Vertical) { name="cutscenes" };
        cutscenes.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        cutscenes.AddToClassList("debug-scroll-list");
        rightContainer.Add(cutscenes);

        // == BUTTONS ==

        var aetherButton = new Button() { name = "placeAether", text = "Place Aether"};
        Click(aetherButton, (evt) => {
            var placer = FindObjectOfType<ObjectPlacerInteraction>();
            // Both placement buttons set the placer's source-prop and super-tool flag before
            // switching modes, so the placer already holds the new prop when SkipToMode enters it.
            placer.cameFromSuperTool = true;
            placer.currentlyPlacing = PropPrototypeId.SourceSingle;
            FindObjectOfType<InteractionModeSelector>().SkipToMode(placer);
        });
        leftContainer.Add(aetherButton);

        var debugHudPanel = FindObjectOfType<GameHud>().debugHudPanel;
        // A missing debug HUD panel shows as OFF, and the click handler then does nothing.
        var debugHudBtn = new Button() { name = "debugHud", text = "Debug HUD: " + (debugHudPanel != null && debugHudPanel.visible ? "ON" : "OFF") };
        var debugHudBtn2 = debugHudBtn;
        Click(debugHudBtn2, (evt) => {
            var dh = FindObjectOfType<GameHud>().debugHudPanel;
            if (dh == null) return;
            dh.visible = !dh.visible;
            // The new visibility is written to settings and saved at once, so the HUD choice
            // persists.
            PiperMain.p.settings.debugHudPanelOpen = dh.visible;
            PiperMain.p.settings.save();
            debugHudBtn2.text = "Debug HUD: " + (dh.visible ? "ON" : "OFF");
        });
        leftContainer.Add(debugHudBtn2);

        var sparkButton = new Button() { name = "placeSpark", text = "Place Spark"};
        Click(sparkButton, (evt) => {
            var placer = FindObjectOfType<ObjectPlacerInteraction>();
            placer.cameFromSuperTool = true;
            placer.currentlyPlacing = PropPrototypeId.SourceSpark;
            FindObjectOfType<InteractionModeSelector>().SkipToMode(placer);
        });
        leftContainer.Add(sparkButton);

        var saveLoadToggle = new Toggle() { name = "saveLoad", text = "Save/Load Enabled", value = true };
        saveLoadToggle.RegisterCallback<ChangeEvent<bool>>((evt) => {
            // The escape menu lives in the game's hierarchy, so only ever touch it on the
            // real runtime menu, never while standalone-previewing.
            if (!inert) FindFirstObjectByType<EscapeMenu>().saveLoadEnabled = evt.newValue;
        });
        // Seed the field to the toggle's current (default) value rather than relying on the event.
        if (!inert) FindFirstObjectByType<EscapeMenu>().saveLoadEnabled = saveLoadToggle.value;
        leftContainer.Add(saveLoadToggle);

        var vsyncToggle = new Toggle() { name = "vsync", text = "VSync", value = PiperMain.p.settings.vsyncEnabled };
        vsyncToggle.RegisterCallback<ChangeEvent<bool>>((evt) => {
            // Preview mode leaves settings untouched; otherwise the change is saved and display
            // settings reapplied right away.
            if (inert) return;
            PiperMain.p.settings.vsyncEnabled = evt.newValue;
            PiperMain.p.settings.save();
            PiperMain.p.ApplyDisplaySettings();
        });
        leftContainer.Add(vsyncToggle);

        researchNodeDropdown = new DropdownField() { name = "researchNodeDropdown" };
        leftContainer.Add(researchNodeDropdown);

        var placeResearchNodeBtn = new Button() { name = "placeResearchNode", text = "Place Research Node" };
        Click(placeResearchNodeBtn, (evt) => {
            // The dropdown index lines up with researchDropdownIds; -1, which
            // RefreshResearchNodeDropdown sets for an empty list, fails the range check and the
            // click does nothing.
            int idx = researchNodeDropdown.index;
            if (idx < 0 || idx >= researchDropdownIds.Count) return;
            ResearchId chosen = researchDropdownIds[idx];
            var placer = FindObjectOfType<ResearchNodePlacerInteraction>();
            if (placer == null) { Debug.LogError("DebugMenu: no ResearchNodePlacerInteraction found in scene."); return; }
            placer.cameFromSuperTool = true;
            placer.researchIdToPlace = chosen;
            // The placer is given the chosen id before the mode switch so it places that node.
            FindObjectOfType<InteractionModeSelector>().SkipToMode(placer);
        });
        leftContainer.Add(placeResearchNodeBtn);

        // == LEVEL TOOLS ==
        var levelToolsHeading = new Label() { name = "levelToolsHeading", text = "Level Tools" };
        leftContainer.Add(levelToolsHeading);
        levelToolsHeading.AddToClassList("heading");

        levelChunkDropdown = new DropdownField() { name = "levelChunkDropdown" };
        leftContainer.Add(levelChunkDropdown);

        var reloadLevelChunkPropsBtn = new Button() { name = "reloadLevelChunkProps", text = "Reload Props" };
        Click(reloadLevelChunkPropsBtn, (evt) => {
            int idx = levelChunkDropdown.index;
            // All four level chunk buttons share this guard: an empty dropdown has index -1 and
            // returns here.
            if (idx < 0 || idx >= levelChunkDropdownChunks.Count) return;
            LevelChunk chunk = levelChunkDropdownChunks[idx];
            // A chunk destroyed since the last refresh compares equal to null under Unity's object
            // equality, so it is skipped.
            if (chunk == null) return;
            PiperMain.p.game.syncer.reloadLevelChunkProps(
                PiperMain.p.game.world, chunk,
                false,
                out int removed, out int added);
            Debug.Log($"DebugMenu: LevelChunk '{chunk.gameObject.name}' reload - removed {removed} props, added {added} props.");
        });
        leftContainer.Add(reloadLevelChunkPropsBtn);

        var reloadLevelChunkPropsKeepPlayerBtn = new Button() { name = "reloadLevelChunkPropsKeepPlayer", text = "Reload Props (Keep Player-Placed)" };
        Click(reloadLevelChunkPropsKeepPlayerBtn, (evt) => {
            int idx = levelChunkDropdown.index;
            if (idx < 0 || idx >= levelChunkDropdownChunks.Count) return;
            LevelChunk chunk = levelChunkDropdownChunks[idx];
            if (chunk == null) return;
            // Same reload as the previous button except the flag passed is true, matching this
            // button's keep-player-placed label.
            PiperMain.p.game.syncer.reloadLevelChunkProps(
                PiperMain.p.game.world, chunk,
                true,
                out int removed, out int added);
            Debug.Log($"DebugMenu: LevelChunk '{chunk.gameObject.name}' reload (keep player-placed) - removed {removed} props, added {added} props.");
        });
        leftContainer.Add(reloadLevelChunkPropsKeepPlayerBtn);

        var reloadLevelChunkDataPanelsBtn = new Button() { name = "reloadLevelChunkDataPanels", text = "Reload Data Panels" };
        Click(reloadLevelChunkDataPanelsBtn, (evt) => {
            int idx = levelChunkDropdown.index;
            if (idx < 0 || idx >= levelChunkDropdownChunks.Count) return;
            LevelChunk chunk = levelChunkDropdownChunks[idx];
            if (chunk == null) return;
            // Reloads only props whose prototype is in the given array, here just DataPanel; the
            // next button passes both workshop prototypes.
            PiperMain.p.game.syncer.reloadLevelChunkPropsOfType(
                PiperMain.p.game.world, chunk,
                out int removed, out int added,
                new[] { PropPrototypeId.DataPanel });
            Debug.Log($"DebugMenu: LevelChunk '{chunk.gameObject.name}' DataPanel reload - removed {removed} props, added {added} props.");
        });
        leftContainer.Add(reloadLevelChunkDataPanelsBtn);

        var reloadLevelChunkWorkshopsBtn = new Button() { name = "reloadLevelChunkWorkshops", text = "Reload Workshops" };
        Click(reloadLevelChunkWorkshopsBtn, (evt) => {
            int idx = levelChunkDropdown.index;
            if (idx < 0 || idx >= levelChunkDropdownChunks.Count) return;
            LevelChunk chunk = levelChunkDropdownChunks[idx];
            if (chunk == null) return;
            PiperMain.p.game.syncer.reloadLevelChunkPropsOfType(
                PiperMain.p.game.world, chunk,
                out int removed, out int added,
                new[] { PropPrototypeId.Workshop, PropPrototypeId.WorkshopDouble });
            Debug.Log($"DebugMenu: LevelChunk '{chunk.gameObject.name}' Workshop reload - removed {removed} props, added {added} props.");
        });
        leftContainer.Add(reloadLevelChunkWorkshopsBtn);
    }

    /// <summary>
    /// Rebuilds the parallel chunk and name lists together so dropdown index i always names
    /// levelChunkDropdownChunks[i]; the first chunk is preselected, or -1 when none exist.
    /// </summary>
    private void RefreshLevelChunkDropdown()
    {
        levelChunkDropdownChunks.Clear();
        var choices = new List<string>();
        foreach (LevelChunk chunk in FindObjectsOfType<LevelChunk>())
        {
            levelChunkDropdownChunks.Add(chunk);
            choices.Add(chunk.gameObject.name);
        }
        levelChunkDropdown.choices = choices;
        levelChunkDropdown.index = choices.Count > 0 ? 0 : -1;
    }

    /// <summary>
    /// Offers only research ids whose node is not yet built, skipping None and MAX_VALUE; the label
    /// comes from researchDescriptions when present, otherwise the enum name. The first entry is
    /// preselected, or -1 for an empty list.
    /// </summary>
    private void RefreshResearchNodeDropdown()
    {
        researchDropdownIds.Clear();
        var choices = new List<string>();
        foreach (ResearchId rid in Enum.GetValues(typeof(ResearchId)))
        {
            switch (rid)
            {
                case ResearchId.None: break;
                case ResearchId.MAX_VALUE: break;
                default:
                    if (!PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(rid))
                    {
                        researchDropdownIds.Add(rid);
                        string niceName;
                        if (Constants.researchDescriptions.TryGetValue(rid, out ResearchInfo info))
                            niceName = info.name;
                        else
                            niceName = rid.ToString();
                        choices.Add(niceName);
                    }
                    break;
            }
        }
        researchNodeDropdown.choices = choices;
        researchNodeDropdown.index = choices.Count > 0 ? 0 : -1;
    }

    private void SetUpReplayList()
    {
        var replayList = rightContainer.Q<VisualElement>("replays");
        // Cleared first so repeated opens do not pile up duplicate rows.
        replayList.Clear();
        DirectoryInfo dirInfo = new DirectoryInfo(Constants.replaysFolder);
        // A missing replays folder leaves the list empty.
        if (dirInfo.Exists) {
            FileInfo[] info = dirInfo.GetFiles();
            for (int i = 0; i < info.Length; i++) {
                FileInfo file = info[i];
                var item = new VisualElement() { name=file.Name };
                item.AddToClassList("replay-item");
                replayList.Add(item);
                var label = new Label() { text = file.Name };
                item.Add(label);
                // Each file gets eight buttons labelled 0 to 7; button j plays at j times
                // replaySpeed, so with replaySpeed 0.5 button 3 plays at 1.5 and button 0 at 0.
                for (int j = 0; j < 8; j++)
                {
                    var speedButton = new Button() { text = j.ToString() };
                    // The for-loop variable j is a single variable shared by all closures, so it
                    // is copied per pass; without the copy every button would see 8. The file
                    // variable is declared inside the loop and is already per pass.
                    var captureSpeed = j;
                    Click(speedButton, (evt) => {
                        PiperMain.p.goToReplay(file.Name, captureSpeed * replaySpeed, replaySceneName);
                    });
                    item.Add(speedButton);
                }
            }
        }
    }

    private void SetUpCutsceneList()
    {
        var cutsceneList = rightContainer.Q<VisualElement>("cutscenes");
        cutsceneList.Clear();
        // With no camera pan cutscene component the list simply stays empty.
        if (PiperMain.p.game.cameraPanCutscene == null)
        {
            return;
        }
        for (int i = 0; i < PiperMain.p.game.cameraPanCutscene.cutscenes.Length; i++)
        {
            var cutscenes = PiperMain.p.game.cameraPanCutscene.cutscenes;
            var item = new Button() { text = cutscenes[i].name };
            item.AddToClassList("replay-item");
            // Copied for the same closure reason as the replay speeds; the click handler reads the
            // cutscene entry through this index.
            var captureIndex = i;
            Click(item, (evt) => {
                var saveName = cutscenes[captureIndex].saveName;
                // A cutscene with no save name starts a new LoadingScene game with that cutscene
                // index; otherwise its save is loaded with the same index. Both pass the recording
                // choice read at click time.
                if (saveName == null)
                {
                    PiperMain.p.goToNewGame("LoadingScene", null, captureIndex, startRecordingOnLoad);
                }
                else
                {
                    PiperMain.p.goToLoadGame(saveName, captureIndex, startRecordingOnLoad, false);
                }
            });
            cutsceneList.Add(item);
        }
    }

    public void doUpdate()
    {
        // Runs the queued inventory jobs on the caller's frame, then clears them so each runs
        // once.
        foreach (var callback in callbacks) {
            callback();
        }
        callbacks.Clear();

        // Toggle menu with F1
        if(InputFixed.GetKeyDown(KeyCode.F1))
        {
            // F1 is checked even while the menu is closed, so this is the only way doUpdate opens
            // it.
            SetMenuState(!menuOpen);
        }

        if (!menuOpen)
        {
            return;
        }

        // Updated only while open, which also gives the noclip button its first label after
        // opening.
        this.noclipButton.text = $"Noclip: {(PiperMain.p.game.playerObject.noclip ? "ON" : "OFF")}";
    }

    public void SetMenuState(bool state)
    {
        menuOpen = state;
        // Session activity and the first-person controller are told of every change, opening or
        // closing, before the lists are refreshed.
        PiperMain.p.sessionActivity.OnMenuState(MenuId.Debug, state);
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
        if (menuOpen)
        {
            // The lists are rebuilt only when opening, so they reflect world state at that moment,
            // not while the menu stays open.
            RefreshResearchNodeDropdown();
            SetUpCutsceneList();
            SetUpReplayList();
            RefreshLevelChunkDropdown();
        }
    }
}
