/*
 * Builds and drives the in-game HUD on a UI Toolkit panel. Awake creates the panel, and Setup
 * fills its named regions with elements: in main-menu mode only the crosshair layer and the
 * wake-up prompt are skipped too, and most gameplay elements are not created at all. doUpdate is
 * called from outside once per frame to refresh inventory, compass, quest log and progress panels.
 * Visibility is layered: setHudVisible hides whole regions, while gameplayHudVisible and
 * pipeViewActive are combined in ApplyElementVisibility to hide single elements. Methods that
 * touch gameplay elements expect Setup to have run with mainMenu false, because those fields stay
 * null otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Diagnostics;
using UnityEngine.Rendering.Universal;
using Debug = UnityEngine.Debug;

public class GameHud : MonoBehaviour
{
    bool testSet = false;

    /// <summary>
    /// Reflects the last setHudVisible call only; it is separate from gameplayHudVisible, which
    /// hides individual elements rather than whole regions.
    /// </summary>
    public bool visible { get; private set; } = true;
    private bool gameplayHudVisible = true;
    private VisualElement uiRoot;
    private InventoryListElement inventoryList;
    /// <summary>
    /// The three frame layers are passed to HudFrame.ApplyToLayers again on every root geometry
    /// change and every settings change, so their insets follow resizes.
    /// </summary>
    private VisualElement[] frameLayers;
    private VisualElement topLeft;
    private VisualElement fullLeft;
    private VisualElement topRight;
    private VisualElement fullRight;
    private VisualElement topCenter;
    private VisualElement bottomLeft;
    private VisualElement bottomRight;
    private VisualElement bottomCenter;
    private VisualElement crosshairRight;
    private VisualElement crosshairLeft;
    private CrosshairElement crosshair;
    /// <summary>
    /// Flipped by the B key in doUpdate; while true, doUpdate stops setting the access-server
    /// list's visibility and SetGameplayHudVisible stops resetting it.
    /// </summary>
    private bool debugAccessServerOverride = false;
    [NonSerialized]
    public QuestLogElement questLog;
    private CompassElement compassElement;
    private SubstrateProgressElement substrateProgress;
    private AccessServerProgressListElement accessServerProgressList;
    private Label lifeSupportLabel;
    /// <summary>
    /// One element per item id, created the first time the item is seen and then reused every
    /// frame; only ResetInventoryDisplay empties it.
    /// </summary>
    private readonly Dictionary<InventoryItemPrototypeId, InventoryItemElement> inventoryItemElements = new();
    /// <summary>
    /// Computed once per type, so doUpdate walks a fixed array instead of reading the enum each
    /// frame.
    /// </summary>
    private static readonly InventoryItemPrototypeId[] inventoryItemIds = BuildInventoryItemIds();
    private InteractionPromptElement wakeUpPrompt;
    private InteractionPromptElement pipeViewTeleportPrompt;
    private bool wakeUpPromptActive = false;
    /// <summary>
    /// Null means nothing has been applied yet: comparing null with true or false gives false, so
    /// the next UpdateWakeUpPrompt always rewrites the prompt.
    /// </summary>
    private bool? wakeUpPromptReady = null;
    private TooltipManagerElement tooltipManager = null;
    [NonSerialized]
    public DebugHudPanelElement debugHudPanel = null;
    private bool pipeViewActive = false;

    public VisualElement Root => panel.content;

    private UiPanel panel;

    /// <summary>
    /// Keeps every enum value except MAX_VALUE, in ascending order of the underlying value, which
    /// is also the order doUpdate adds items first seen in the same frame.
    /// </summary>
    static InventoryItemPrototypeId[] BuildInventoryItemIds()
    {
        var values = (InventoryItemPrototypeId[])Enum.GetValues(typeof(InventoryItemPrototypeId));
        var result = new List<InventoryItemPrototypeId>(values.Length);
        foreach (var id in values)
            if (id != InventoryItemPrototypeId.MAX_VALUE)
                result.Add(id);
        return result.ToArray();
    }

    /// <summary>
    /// The panel is created here rather than in Setup, so Root is usable before Setup runs; a
    /// ScreenUIHolder must already exist in the scene.
    /// </summary>
    void Awake()
    {
        panel = UiPanel.Create(transform, "HudPanel",
            FindFirstObjectByType<ScreenUIHolder>().panelSettings, 0);
        HudRegions.Build(panel.content);
        UiSkins.Register(UiSurface.Hud, panel);
    }

    void OnDestroy()
    {
        // Undoes the subscription made in Setup, so the settings event no longer calls into a
        // destroyed HUD.
        UiSettings.Changed -= ApplyUiSettings;
    }

    /// <summary>
    /// Call once, after Awake: a second call would add a second copy of every element and subscribe
    /// ApplyUiSettings twice.
    /// </summary>
    public void Setup(bool mainMenu)
    {
        gameplayHudVisible = mainMenu;

        var root = panel.content;
        uiRoot = root;
        frameLayers = new VisualElement[]
        {
            root.Q<VisualElement>("Layer1"),
            root.Q<VisualElement>("Layer2"),
            root.Q<VisualElement>("Layer3")
        };
        // Reapplying the frame on each geometry change keeps the layer insets correct when the
        // screen or panel size changes.
        uiRoot.RegisterCallback<GeometryChangedEvent>(_ => ApplySafeFrame());

        var crossHairLayer = root.Q<VisualElement>("CrossHairLayer");
        crosshairLeft = new VisualElement { name = "crosshair-left" };
        crosshair = new CrosshairElement();
        crosshairRight = new VisualElement { name = "crosshair-right" };
        crossHairLayer.Add(crosshairLeft);
        crossHairLayer.Add(crosshair);
        crossHairLayer.Add(crosshairRight);
        if (mainMenu)
        {
            crosshair.style.display = DisplayStyle.None;
        }

        fullLeft = root.Q("full-left");
        topLeft = root.Q("top-left");
        if (!mainMenu)
        {
            inventoryList = new InventoryListElement();
            fullLeft.Add(inventoryList);
        }
        bottomLeft = root.Q("bottom-left");
        topRight = root.Q("top-right");
        fullRight = root.Q("full-right");

        if (!mainMenu)
        {
            questLog = new QuestLogElement();
            fullRight.Add(questLog);
            // A 10 px empty label acts as a spacer between the quest log and the progress panels
            // below it.
            fullRight.Add(new Label { style = { height = 10 } });
            substrateProgress = new SubstrateProgressElement();
            fullRight.Add(substrateProgress);
            accessServerProgressList = new AccessServerProgressListElement();
            fullRight.Add(accessServerProgressList);
        }

        bottomRight = root.Q("bottom-right");
        if (!mainMenu)
        {
            tooltipManager = new TooltipManagerElement();
            crosshairRight.Add(tooltipManager);

            debugHudPanel = new DebugHudPanelElement();
            // Starts open or closed according to the saved debugHudPanelOpen setting.
            debugHudPanel.visible = PiperMain.p.settings.debugHudPanelOpen;
            debugHudPanel.style.position = Position.Absolute;
            debugHudPanel.style.right = 0;
            debugHudPanel.style.bottom = 0;
            bottomRight.Add(debugHudPanel);
        }
        topCenter = root.Q("top-center");
        if (!mainMenu)
        {
            compassElement = new CompassElement();
            topCenter.Add(compassElement);

            var locationDisplay = new LocationDisplayElement();
            topCenter.Add(locationDisplay);
        }
		bottomCenter = root.Q("bottom-center");

        if (!mainMenu)
        {
            BuildModeLabel();
        }

        if (!mainMenu)
        {
            // Built in code rather than placed in GameHud.uxml: the uxml loader missed the
            // .prompt + .hud-bottom chain and gave the prompt a shrink-wrapping container that
            // pinned its text against the +40 px frame inset. Caller toggles visibility.
            wakeUpPrompt = new InteractionPromptElement { name = "prompt-wake-up" };
            wakeUpPrompt.icon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/keyboard_space");
            wakeUpPrompt.style.display = DisplayStyle.None;
            bottomCenter.Add(wakeUpPrompt);
        }

        // Subscribing and then applying once means the current settings take effect at once,
        // without waiting for the first change.
        UiSettings.Changed += ApplyUiSettings;
        ApplyUiSettings();
    }

    public void ApplyUiSettings()
    {
        // Guards calls that arrive before Setup has assigned uiRoot.
        if (uiRoot == null) return;
        // The hud-font-normal class is on only when the HUD font size setting is Normal and is
        // removed for every other size.
        uiRoot.EnableInClassList("hud-font-normal", PiperMain.p.settings.hudFontSize == HudFontSize.Normal);
        ApplySafeFrame();
    }

    private void ApplySafeFrame()
    {
        HudFrame.ApplyToLayers(uiRoot, frameLayers);
    }

    /// <summary>
    /// Clearing the ready flag forces the first update to write text and icon; after that doUpdate
    /// keeps polling readiness while the prompt is active.
    /// </summary>
    public void ShowWakeUpPrompt()
    {
        wakeUpPromptActive = true;
        wakeUpPromptReady = null;
        UpdateWakeUpPrompt();
        wakeUpPrompt.style.display = DisplayStyle.Flex;
    }

    public void HideWakeUpPrompt()
    {
        wakeUpPromptActive = false;
        wakeUpPrompt.style.display = DisplayStyle.None;
    }

    private void UpdateWakeUpPrompt()
    {
        bool ready = PiperMain.p.game.isNetworkReady();
        // The prompt is rewritten only when readiness changes, not on every frame.
        if (wakeUpPromptReady == ready) return;
        wakeUpPromptReady = ready;

        // Hide icon when waiting — no key available to press until network is ready
        var iconContainer = wakeUpPrompt.Q<VisualElement>(null, "prompt-icon-container");
        iconContainer.style.display = ready ? DisplayStyle.Flex : DisplayStyle.None;

        // Readiness is passed on as the enabled flag, so the prompt reads "Connecting..." and is
        // disabled until the network is ready.
        wakeUpPrompt.setAction(ready ? "Wake Up" : "Connecting...", ready);
    }

    /// <summary>
    /// Hiding also turns the substrate panel off and resets the access-server list; showing again
    /// leaves both to be set back by the next doUpdate.
    /// </summary>
    public void SetGameplayHudVisible(bool visible)
    {
        gameplayHudVisible = visible;
        ApplyElementVisibility();
        if (!visible)
        {
            substrateProgress.SetVisible(false);
            if (!debugAccessServerOverride)
            {
                accessServerProgressList.ResetForRespawn();
            }
        }
    }

    /// <summary>
    /// Add moves the tooltip manager out of its current parent, so it sits under topRight in pipe
    /// view and under crosshairRight otherwise.
    /// </summary>
    public void SetPipeViewActive(bool active)
    {
        pipeViewActive = active;
        ApplyElementVisibility();
        tooltipManager.EnableInClassList("pipe-view", active);
        (active ? (VisualElement)topRight : crosshairRight).Add(tooltipManager);
    }

    /// <summary>
    /// The inventory and quest log need gameplay visible and pipe view off; the crosshair, location
    /// and compass follow only gameplayHudVisible.
    /// </summary>
    private void ApplyElementVisibility()
    {
        DisplayStyle show = gameplayHudVisible ? DisplayStyle.Flex : DisplayStyle.None;
        DisplayStyle inventoryVisible = gameplayHudVisible && !pipeViewActive ? DisplayStyle.Flex : DisplayStyle.None;
        questLog.style.display = inventoryVisible;
        inventoryList.style.display = inventoryVisible;
        crosshair.style.display = show;
        uiRoot.Q<LocationDisplayElement>().style.display = show;
        compassElement.style.display = show;

        // Pipe view only forces the progress panels off here; doUpdate turns them back on once
        // pipe view ends and their own conditions hold.
        if (pipeViewActive)
        {
            substrateProgress.SetVisible(false);
            accessServerProgressList.SetVisible(false);
        }
    }

    /// <summary>
    /// Builds a hidden row holding a key label and an empty value label under parent, and returns
    /// the value label so the caller can set its text and show the row.
    /// </summary>
    Label CreateStatusReadout(string key, VisualElement parent)
    {
        var row = new VisualElement();
        row.AddToClassList("hud-status-readout");
        row.style.display = DisplayStyle.None;

        var keyLabel = new Label { text = key };
        keyLabel.AddToClassList("status-key");
        row.Add(keyLabel);

        var value = new Label();
        value.AddToClassList("status-value");
        row.Add(value);

        parent.Add(row);
        return value;
    }

    /// <summary>
    /// Below a minute the seconds are truncated, and above that the larger unit is rounded up: 45.7
    /// gives "45 seconds", 90 gives ceil(1.5) as "&lt;2 minutes", 3600 gives "&lt;1 hours" and
    /// 86400 gives "&lt;1 days".
    /// </summary>
    public static string FormatStatusTime(float seconds)
    {
        if (seconds < 60f)
        {
            return $"{(int)seconds} seconds";
        }
        if (seconds < 60 * 60f)
        {
            return $"<{(int)Math.Ceiling(seconds / 60)} minutes";
        }
        if (seconds < 24 * 60 * 60f)
        {
            return $"<{(int)Math.Ceiling(seconds / 60 / 60)} hours";
        }
        return $"<{(int)Math.Ceiling(seconds / 24 / 60 / 60)} days";
    }

    /// <summary>
    /// Besides the mode label, this builds the click and scroll prompts; the Change*Prompt methods
    /// find them again by the names given here.
    /// </summary>
    void BuildModeLabel()
    {
        var label = new Label { name = "mode-label" };
        label.AddToClassList("hudtext");
        bottomCenter.Add(label);

        var mouseLeftSprite = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_left");
        var mouseRightSprite = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_right");
        var scrollWheelSprite = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_scroll_vertical");

        crosshairLeft.Add(new InteractionPromptElement()
        {
            name = "prompt-left-click",
            icon = mouseLeftSprite,
        });

        // The teleport prompt is kept in a field and placed in bottomLeft rather than beside the
        // crosshair, so it is set directly instead of by a name query.
        pipeViewTeleportPrompt = new InteractionPromptElement()
        {
            name = "prompt-pipe-view-teleport",
            icon = mouseLeftSprite,
            modifierSprite = Resources.Load<Sprite>("Glyphs/KeyboardMouse/keyboard_shift"),
        };
        pipeViewTeleportPrompt.style.alignSelf = Align.FlexStart;
        pipeViewTeleportPrompt.style.marginTop = StyleKeyword.Initial;
        bottomLeft.Add(pipeViewTeleportPrompt);

        crosshairLeft.Add(new InteractionPromptElement()
        {
            name = "prompt-right-click",
            icon = mouseRightSprite,
        });

        crosshairLeft.Add(new InteractionPromptElement()
        {
            name = "prompt-scroll-wheel",
            icon = scrollWheelSprite,
        });
    }

    public void doUpdate()
    {
        var p = PiperMain.p;
        var world = p.game.world;

        // Readiness is polled only while the wake-up prompt is showing.
        if (wakeUpPromptActive)
        {
            UpdateWakeUpPrompt();
        }

        if (gameplayHudVisible)
        {
            // An item gets an element only once the inventory marks it as seen; after that its
            // title and count are written every frame, even when the count is zero.
            foreach (var id in inventoryItemIds)
            {
                if (world.data.inventory.getSeen(id))
                {
                    if (!inventoryItemElements.TryGetValue(id, out var itemVisualElement))
                    {
                        itemVisualElement = new InventoryItemElement { name = $"{id}-item" };
                        inventoryList.Add(itemVisualElement);
                        // SlideIn runs only when the element is first created, not on later
                        // updates.
                        itemVisualElement.SlideIn();
                        inventoryItemElements[id] = itemVisualElement;
                    }
                    itemVisualElement.itemId = id;
                    itemVisualElement.title = InventoryItemPrototypes.instance[id].name;
                    int count = world.data.inventory.getCount(id);
                    itemVisualElement.quantity = count;
                }
            }

            inventoryList.UpdateElement();

            var locationDisplay = topCenter.Q<LocationDisplayElement>();
            locationDisplay.UpdateElement();

            compassElement.UpdateElement(p.game.playerObject.characterCamera.transform,
                PiperMain.p.game.world.data.goalData.hasBeenToSubstrateMaker);

            questLog.update();
            // The substrate panel needs the quest log to ask for it and pipe view to be off; it is
            // hidden in every other case.
            if (questLog.shouldShowSubstrateProgress && !pipeViewActive)
            {
                substrateProgress.SetVisible(true);
                substrateProgress.UpdateElement(world);
            }
            else
            {
                substrateProgress.SetVisible(false);
            }

            accessServerProgressList.UpdateElement(world);

            if (!debugAccessServerOverride)
            {
                accessServerProgressList.SetVisible(
                    accessServerProgressList.HasDiscoveredAnySector && !pipeViewActive);
            }
        }

        // The B-key toggle is checked even while the gameplay HUD is hidden.
        if (InputFixed.GetKeyDown(KeyCode.B))
        {
            debugAccessServerOverride = !debugAccessServerOverride;
            accessServerProgressList.DebugToggleVisible();
        }

        tooltipManager.update();

        // The debug panel exists only when Setup ran with mainMenu false.
        if (debugHudPanel != null)
        {
            debugHudPanel.updateFromNetwork(p.game.networkManager);
            debugHudPanel.updateFromCamera(p.game.playerObject.characterCamera);
        }
    }

    public void toggleHud()
    {
        setHudVisible(!visible);
    }

    /// <summary>
    /// Hides whole regions, which is independent of the per-element display set by
    /// ApplyElementVisibility; the crosshair is written by both, so the later call decides it.
    /// </summary>
    public void setHudVisible(bool value)
    {
        visible = value;
        DisplayStyle show = visible ? DisplayStyle.Flex : DisplayStyle.None;
        topLeft.style.display = show;
        topRight.style.display = show;
        fullLeft.style.display = show;
        fullRight.style.display = show;
        topCenter.style.display = show;
        bottomLeft.style.display = show;
        bottomRight.style.display = show;
        bottomCenter.style.display = show;
        crosshairRight.style.display = show;
        crosshairLeft.style.display = show;
        crosshair.style.display = show;
    }

	public void ToggleInventoryNames() => inventoryList.ToggleNames();

    /// <summary>
    /// After the cache is cleared, the next doUpdate creates new elements, each with its slide-in,
    /// for every item already seen.
    /// </summary>
    public void ResetInventoryDisplay()
    {
        inventoryList.ResetElement();
        inventoryItemElements.Clear();
    }

    public void ToggleQuestList(bool skip = false)
    {
        uiRoot.Q<QuestLogElement>().ToggleVisibility(skip);
    }

    public void SetLocation(string location)
    {
        // Location and sub-location are stored in upper case; both setters use the first
        // LocationDisplayElement found under the root.
        uiRoot.Q<LocationDisplayElement>().location = location.ToUpper();
    }

    public void SetSubLocation(string subLocation)
    {
        uiRoot.Q<LocationDisplayElement>().subLocation = subLocation.ToUpper();
    }

    public void ChangeModeText(string text)
    {
        var label = bottomCenter.Q<Label>("mode-label");
        label.text = text;
    }

    public void ChangeLeftClickPrompt(string text = "",
        bool canDo = true,
        string errorMessage = "",
        bool isHoldInteraction = false)
    {
        var prompt = crosshairLeft.Q<InteractionPromptElement>("prompt-left-click");
        prompt.setAction(text, canDo, errorMessage, isHoldInteraction);
    }

    public void ChangePipeViewTeleportPrompt(string text = "",
        bool enabled = true,
        string errorMessage = "")
    {
        pipeViewTeleportPrompt.setAction(text, enabled, errorMessage);
    }

    public void ChangeRightClickPrompt(string text = "",
        bool canDo = true,
        string errorMessage = "",
        bool isHoldInteraction = false)
    {
        var prompt = crosshairLeft.Q<InteractionPromptElement>("prompt-right-click");
        prompt.setAction(text, canDo, errorMessage, isHoldInteraction);
    }

    public void ChangeScrollWheelPrompt(string text = "",
        bool canDo = true,
        string errorMessage = "")
    {
        var prompt = crosshairLeft.Q<InteractionPromptElement>("prompt-scroll-wheel");
        prompt.setAction(text, canDo, errorMessage);
    }

    public void ClearTooltip()
    {
        tooltipManager.ClearTooltip();
    }

    public void MarkTooltipDirty()
    {
        tooltipManager.MarkTooltipDirty();
    }

    /// <summary>
    /// Only passes the values on to the tooltip manager, which uses them when it picks what to
    /// show.
    /// </summary>
    public void SetTooltipValues(bool canTipThroughWalls, float tipViewDistance)
    {
        tooltipManager.canTipThroughWalls = canTipThroughWalls;
        tooltipManager.tipViewDistance = tipViewDistance;
    }

    public CrosshairElement GetCrosshair()
    {
        return crosshair;
    }

    public void SetCrosshairSprite(Sprite sprite)
    {
        crosshair.sprite = sprite;
    }

    public void SetCrosshairImageSize(float size)
    {
        crosshair.imageSize = size;
    }

    public void SetCrosshairSquareSize(float size)
    {
        crosshair.squareSize = size;
    }

    public void SetCrosshairStyle(CrosshairStyle style)
    {
        crosshair.SetStyle(style);
    }

    public void SetCrosshairProgress(float progress)
    {
        crosshair.SetProgress(progress);
    }

    public void ClearCrosshairProgress()
    {
        crosshair.ClearProgress();
    }
}
