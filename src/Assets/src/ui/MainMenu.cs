/*
 * Builds and runs the main menu with Unity UI Toolkit. It makes a column of buttons, a panel area
 * where one sub-panel at a time opens, a footer of external links and a version label. Setup
 * builds the tree into the root given to Configure if there is one, otherwise into the panel Awake
 * creates. SetMenuState then shows or hides it and refreshes the save-dependent buttons. Every
 * command goes through an IMenuActions: GameMenuActions forwards to the running game, while
 * InertMenuActions only reports each call as text. CreditsData fills the credits from a static
 * list in a fixed section order and records each entry for searching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
public class MainMenu : MonoBehaviour {
    /// <summary>
    /// The column's text buttons in creation order: New Game, Continue, Load Game, Join Game,
    /// Settings, Credits, Quit. Keyboard navigation and FocusFirst walk this list, and OpenPanel
    /// disables every entry but the active one. Social link buttons are never added.
    /// </summary>
    readonly List<Button> allButtons = new List<Button>();
    /// <summary>
    /// Maps each panel-opening button to its original label and its panel, so ClosePanel can put
    /// the label back after OpenPanel has changed it to "Back".
    /// </summary>
    readonly Dictionary<Button, (string normalLabel, MenuViewPanel panel)> panelButtons = new();
    VisualElement uiRoot;
    /// <summary>
    /// Set only by SetMenuState. While false, doUpdate and the panel's Attached handler do nothing.
    /// </summary>
    bool menuOpen;
    VisualElement container;
    /// <summary>
    /// The button whose panel is open, or null. OpenPanel closes any previous panel first, so at
    /// most one is open.
    /// </summary>
    Button activeButton;
    SettingsPanel settingsPanel;
    JoinGamePanel joinGamePanel;
    LoadGamePanel loadGamePanel;
    CreditsPanel creditsPanel;
    Button continueButton;
    Button loadGameButton;
    /// <summary>
    /// Configure can replace this. It must do so before Setup for the join and load panels to get
    /// the replacement, because BuildInto passes the current value to their constructors.
    /// </summary>
    IMenuActions actions = new GameMenuActions();
    const string discordUrl = "https://discord.gg/INVITE_CODE";
    /// <summary>
    /// Stays null in standalone mode. The standaloneRoot == null checks keep calls into the running
    /// game out of that mode.
    /// </summary>
    UiPanel panel;
    VisualElement standaloneRoot;

    public void ApplyUiSettings() {
        // Does nothing until BuildInto has set both the root and the container.
        if (uiRoot != null && container != null) HudFrame.ApplyToMenu(uiRoot, container);
    }

    public void Configure(VisualElement root, IMenuActions menuActions) { standaloneRoot = root; actions = menuActions; }

    void Awake() {
        // With a standalone root no panel is created, so later code must not assume one exists.
        if (standaloneRoot != null) return;
        panel = UiPanel.Create(transform, "MainMenuPanel", GetComponent<ScreenUIHolder>().panelSettings, 20);
        UiSkins.Register(UiSurface.MainMenu, panel);
    }

    /// <summary>
    /// Removes the handler Setup adds, so later settings changes no longer call into a destroyed
    /// menu.
    /// </summary>
    void OnDestroy() { UiSettings.Changed -= ApplyUiSettings; }

    public void Setup() {
        BuildInto(standaloneRoot ?? panel.content);
        UiSettings.Changed += ApplyUiSettings;
        // Each time the panel is attached again while the menu is open, focus returns to the first
        // usable button. Each Setup call adds one more handler.
        if (panel != null) panel.Attached += () => { if (menuOpen) FocusFirst(); };
    }

    /// <summary>Forces the menu visible with saves present, for screenshot tests.</summary>
    public void ShowForTest() {
        container.style.display = DisplayStyle.Flex;
        continueButton.style.display = DisplayStyle.Flex;
        loadGameButton.style.display = DisplayStyle.Flex;
    }

    void BuildInto(VisualElement root) {
        uiRoot = root;
        container = new VisualElement();
        container.AddToClassList("menu");
        container.AddToClassList("main-menu");
        uiRoot.Add(container);
        // Settings are applied again after every layout change of the root, not only when
        // UiSettings.Changed fires.
        uiRoot.RegisterCallback<GeometryChangedEvent>(_ => ApplyUiSettings());

        var mainContent = new VisualElement();
        mainContent.AddToClassList("menu-main-content");
        container.Add(mainContent);

        var buttonColumn = new VisualElement();
        buttonColumn.AddToClassList("menu-button-column");
        mainContent.Add(buttonColumn);

        var panelArea = new VisualElement();
        panelArea.AddToClassList("menu-panel-area");
        mainContent.Add(panelArea);

        // The call-to-action box lives in the panel area next to the sub-panels rather than in the
        // footer.
        var discordCta = new VisualElement();
        discordCta.AddToClassList("menu-discord-cta");
        panelArea.Add(discordCta);
        var ctaHeading = new Label("Testers! Join us on Discord");
        ctaHeading.AddToClassList("menu-discord-cta-heading");
        discordCta.Add(ctaHeading);
        var ctaText = new Label("Found a bug? Post it in our Discord, or just come to share what you have made.");
        ctaText.AddToClassList("menu-discord-cta-text");
        discordCta.Add(ctaText);
        var ctaDiscordIcon = MakeSocialButton("icon-discord", discordUrl);
        ctaDiscordIcon.AddToClassList("menu-social-icon-btn--discord");
        ctaDiscordIcon.AddToClassList("menu-discord-cta-icon-btn");
        discordCta.Add(ctaDiscordIcon);

        // All four panels are added to the panel area up front; their Show and Hide decide which
        // one is visible.
        settingsPanel = new SettingsPanel();
        joinGamePanel = new JoinGamePanel(actions);
        loadGamePanel = new LoadGamePanel(actions);
        creditsPanel = new CreditsPanel();
        panelArea.Add(settingsPanel);
        panelArea.Add(joinGamePanel);
        panelArea.Add(loadGamePanel);
        panelArea.Add(creditsPanel);

        // New Game, Continue and Quit act at once through actions instead of opening a panel, so
        // they have no entry in panelButtons.
        var newGame = MakeButton("New Game", "newGame");
        newGame.RegisterCallback<ClickEvent>(_ => actions.NewGame());
        buttonColumn.Add(newGame);

        continueButton = MakeButton("Continue", "continueGame");
        continueButton.RegisterCallback<ClickEvent>(_ => ContinueMostRecentSave());
        buttonColumn.Add(continueButton);

        // Kept in a field because RefreshSaveButtonVisibility hides it when no save file exists.
        loadGameButton = MakeMenuButton("Load Game", loadGamePanel);
        buttonColumn.Add(loadGameButton);
        buttonColumn.Add(MakeMenuButton("Join Game", joinGamePanel));

        buttonColumn.Add(MakeDivider());

        buttonColumn.Add(MakeMenuButton("Settings", settingsPanel));
        buttonColumn.Add(MakeMenuButton("Credits", creditsPanel));

        buttonColumn.Add(MakeDivider());

        var quit = MakeButton("Quit", null);
        quit.RegisterCallback<ClickEvent>(_ => actions.QuitToDesktop());
        buttonColumn.Add(quit);

        // Up and Down moves anywhere inside the container are handled by OnNavigationMove, which
        // wraps around allButtons.
        container.RegisterCallback<NavigationMoveEvent>(OnNavigationMove);

        var footer = new VisualElement();
        footer.AddToClassList("menu-footer");
        container.Add(footer);

        var footerLeft = new VisualElement();
        footerLeft.AddToClassList("menu-footer-left");
        footer.Add(footerLeft);
        var redditBtn = MakeSocialButton("icon-reddit", "https://reddit.com/r/piperspace");
        redditBtn.AddToClassList("menu-social-icon-btn--reddit");
        footerLeft.Add(redditBtn);
        var discordBtn = MakeSocialButton("icon-discord", discordUrl);
        discordBtn.AddToClassList("menu-social-icon-btn--discord");
        footerLeft.Add(discordBtn);
        footerLeft.Add(MakeSteamWishlistButton("https://store.steampowered.com/app/STEAM_APP_ID/Piperspace/"));

        var footerRight = new VisualElement();
        footerRight.AddToClassList("menu-footer-right");
        footer.Add(footerRight);
        var versionLabel = new Label("v" + Application.version);
        versionLabel.AddToClassList("menu-version-label");
        footerRight.Add(versionLabel);

        // The menu starts hidden; SetMenuState(true) makes it visible.
        container.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// A null name leaves the button's default name.
    /// </summary>
    Button MakeButton(string text, string name) {
        var btn = new Button { text = text };
        if (name != null) btn.name = name;
        allButtons.Add(btn);
        return btn;
    }

    /// <summary>
    /// Clicking the active button closes its panel; clicking any other opens that button's panel.
    /// The label stored is the text given here, which OpenPanel later overwrites.
    /// </summary>
    Button MakeMenuButton(string text, MenuViewPanel panel) {
        var btn = new Button { text = text };
        panelButtons[btn] = (text, panel);
        btn.RegisterCallback<ClickEvent>(_ => {
            if (activeButton == btn) ClosePanel();
            else OpenPanel(btn);
        });
        allButtons.Add(btn);
        return btn;
    }

    /// <summary>
    /// The click opens the URL through actions, so InertMenuActions only reports it. If the sprite
    /// is missing, the button has no background image.
    /// </summary>
    Button MakeSocialButton(string iconName, string url) {
        var btn = new Button(() => actions.OpenUrl(url));
        btn.AddToClassList("menu-social-icon-btn");
        var sprite = Resources.Load<Sprite>("Sprites/" + iconName);
        if (sprite != null) btn.style.backgroundImage = new StyleBackground(sprite);
        return btn;
    }

    /// <summary>
    /// A plain element with a click callback rather than a Button, and it is not put into
    /// allButtons.
    /// </summary>
    VisualElement MakeSteamWishlistButton(string url) {
        var btn = new VisualElement();
        btn.AddToClassList("menu-steam-wishlist");
        btn.RegisterCallback<ClickEvent>(_ => actions.OpenUrl(url));

        var icon = new VisualElement();
        icon.AddToClassList("steam-icon");
        var sprite = Resources.Load<Sprite>("Sprites/icon-steam");
        if (sprite != null) icon.style.backgroundImage = new StyleBackground(sprite);
        btn.Add(icon);

        var label = new Label("Wishlist on Steam");
        label.AddToClassList("steam-label");
        btn.Add(label);

        return btn;
    }

    static VisualElement MakeDivider() {
        var divider = new VisualElement();
        divider.AddToClassList("menu-divider");
        return divider;
    }

    /// <summary>
    /// Picks the first button in allButtons that is enabled and whose inline display style is not
    /// None. Buttons hidden by RefreshSaveButtonVisibility are therefore skipped.
    /// </summary>
    void FocusFirst() {
        foreach (var btn in allButtons) {
            if (btn.enabledSelf && btn.style.display != DisplayStyle.None) {
                btn.Focus();
                break;
            }
        }
    }

    /// <summary>
    /// Left and Right give dir 0 and return early, so the event is left to default handling.
    /// </summary>
    void OnNavigationMove(NavigationMoveEvent evt) {
        int dir = evt.direction == NavigationMoveEvent.Direction.Up ? -1
                : evt.direction == NavigationMoveEvent.Direction.Down ? 1 : 0;
        if (dir == 0) return;

        // If there is no panel or focus controller, focused is null and currentIndex stays -1.
        var focused = container.panel?.focusController?.focusedElement;
        int currentIndex = -1;
        for (int i = 0; i < allButtons.Count; i++) {
            if (allButtons[i] == focused) { currentIndex = i; break; }
        }

        for (int i = 1; i <= allButtons.Count; i++) {
            // The double modulo wraps negative indices. With 7 buttons, focus on New Game (0) and
            // Up: (0 - 1) % 7 = -1, then (-1 + 7) % 7 = 6, which is Quit. With nothing focused
            // (-1), Down reaches 0 first and Up reaches 5.
            int next = ((currentIndex + i * dir) % allButtons.Count + allButtons.Count) % allButtons.Count;
            // Each button is tried at most once. If none is usable, focus stays put and the event
            // propagates.
            if (allButtons[next].enabledSelf && allButtons[next].style.display != DisplayStyle.None) {
                allButtons[next].Focus();
                // Stops the event only after focus has moved, so default navigation doesn't move
                // it a second time.
                evt.StopPropagation();
                break;
            }
        }
    }

    void OpenPanel(Button btn) {
        // Closing first restores the previous button's label and enabled state before this one
        // takes over.
        if (activeButton != null) ClosePanel();
        activeButton = btn;

        btn.text = "Back";
        btn.AddToClassList("menu-button--active");

        var p = panelButtons[btn].panel;
        p.Show();
        p.FocusFirst();

        // With the others disabled, only the active button (now "Back") and the open panel respond
        // until ClosePanel.
        foreach (var other in allButtons)
            if (other != btn) other.SetEnabled(false);
    }

    void ClosePanel() {
        if (activeButton == null) return;
        var (label, p) = panelButtons[activeButton];
        // Kept in a local because activeButton is cleared before focus returns to it.
        var btn = activeButton;
        activeButton.text = label;
        activeButton.RemoveFromClassList("menu-button--active");

        p.Hide();

        foreach (var other in allButtons)
            other.SetEnabled(true);
        activeButton = null;
        // Focus goes back to the button that opened the panel, not to the first button.
        btn.Focus();
    }

    /// <summary>
    /// The owner has to call this. Escape closes an open panel only while the menu is open.
    /// </summary>
    public void doUpdate() {
        if (!menuOpen) return;
        if (activeButton != null && InputFixed.GetKeyDown(KeyCode.Escape))
            ClosePanel();
    }

    public void SetMenuState(bool state) {
        menuOpen = state;
        // Session activity and the first-person controller are told about the state only when
        // running in the game.
        if (standaloneRoot == null) PiperMain.p.sessionActivity.OnMenuState(MenuId.Main, state);
        // Hiding the menu closes any open panel, so it reopens showing the plain button column.
        if (!state) ClosePanel();
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        if (menuOpen) {
            RefreshSaveButtonVisibility();
            // Focus is set 50 ms later on the container's scheduler rather than right away.
            container.schedule.Execute(FocusFirst).StartingIn(50);
        }
        // Takes the first FirstPersonController in the scene and passes it the same state.
        if (standaloneRoot == null) UnityEngine.Object.FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }

    /// <summary>
    /// Continue needs the newest save to have the current save version; Load Game needs only that
    /// some save exists. Example: if the newest file is from an older version, Continue is hidden
    /// and Load Game is shown.
    /// </summary>
    void RefreshSaveButtonVisibility() {
        string mostRecentSave = GetMostRecentSave();
        bool hasCurrentSave = mostRecentSave != null && IsSaveCompatible(Path.Join(Constants.saveGameFolder, mostRecentSave));
        continueButton.style.display = hasCurrentSave ? DisplayStyle.Flex : DisplayStyle.None;
        loadGameButton.style.display = mostRecentSave != null ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Returns the file name only, not the path, of the .bin file with the latest LastWriteTime.
    /// Returns null when the folder is missing or holds no .bin files.
    /// </summary>
    static string GetMostRecentSave() {
        string folder = Constants.saveGameFolder;
        if (!Directory.Exists(folder)) return null;
        return new DirectoryInfo(folder)
            .GetFiles("*.bin")
            .OrderByDescending(f => f.LastWriteTime)
            .FirstOrDefault()?.Name;
    }

    /// <summary>
    /// The result of TryReadSaveVersion is ignored; only fileVersion is compared. Any exception,
    /// such as a read failure, gives false.
    /// </summary>
    static bool IsSaveCompatible(string path) {
        try {
            World.TryReadSaveVersion(File.ReadAllBytes(path), out int fileVersion, out _);
            return fileVersion == Constants.saveVersion;
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Looks up the newest save again at click time and loads it by file name.
    /// </summary>
    void ContinueMostRecentSave() {
        string mostRecentSave = GetMostRecentSave();
        if (mostRecentSave != null) actions.LoadGame(mostRecentSave);
    }
}
/// <summary>
/// Forwards each menu command to the running game through PiperMain.p, or to Unity's Application
/// for URLs and quitting.
/// </summary>
public class GameMenuActions : IMenuActions {
    public void NewGame() => PiperMain.p.goToNewGame("LoadingScene");
    public void LoadGame(string fileName, bool migrate = false) => PiperMain.p.goToLoadGame(fileName, migrate: migrate);
    public void JoinGame(string address) => PiperMain.p.goToJoinGame(address);
    public void Save(Action onSaved) => PiperMain.p.game.SaveGameDeferred(onSaved);
    public void StartHosting() => PiperMain.p.game.StartHostingDeferred();
    public void StopHosting() => PiperMain.p.game.GoSingleplayerDeferred();
    /// <summary>
    /// Respawns at the first RespawnTransform found. Inside the wakeup callback it queues a
    /// RespawnData with that position and rotation, flagged wasted.
    /// </summary>
    public void Unstuck() {
        var spawn = UnityEngine.Object.FindFirstObjectByType<RespawnTransform>().transform;
        PiperMain.p.game.playerObject.respawnWithWakeupEffect(() =>
            PiperMain.p.game.inputActionManager.add(new RespawnData {
                respawnPosition = spawn.position,
                respawnRotation = spawn.rotation.eulerAngles,
                wasted = true
            }));
    }
    public void QuitToMainMenu() => PiperMain.p.goToMainMenu();
    public void OpenUrl(string url) => Application.OpenURL(url);
    public void QuitToDesktop() => Application.Quit();
}
/// <summary>
/// Performs no action. Each call raises Invoked with a text description of the call and its
/// arguments.
/// </summary>
public class InertMenuActions : IMenuActions {
    public event Action<string> Invoked;
    public void NewGame() => Invoked?.Invoke("NewGame");
    public void LoadGame(string fileName, bool migrate = false) => Invoked?.Invoke($"LoadGame({fileName}, migrate: {migrate})");
    public void JoinGame(string address) => Invoked?.Invoke("JoinGame(" + address + ")");
    /// <summary>
    /// Calls onSaved at once, so a caller waiting on the save callback still continues.
    /// </summary>
    public void Save(Action onSaved) { Invoked?.Invoke("Save"); onSaved?.Invoke(); }
    public void StartHosting() => Invoked?.Invoke("StartHosting");
    public void StopHosting() => Invoked?.Invoke("StopHosting");
    public void Unstuck() => Invoked?.Invoke("Unstuck");
    public void QuitToMainMenu() => Invoked?.Invoke("QuitToMainMenu");
    public void QuitToDesktop() => Invoked?.Invoke("QuitToDesktop");
    public void OpenUrl(string url) => Invoked?.Invoke("OpenUrl(" + url + ")");
}
public static class CreditsData {
    /// <summary>
    /// Sets the order and header text of the credit sections. BuildSection skips any category with
    /// no entries.
    /// </summary>
    static readonly (CreditCategory, string)[] SectionOrder = {
        (CreditCategory.Development, "DEVELOPMENT"),
        (CreditCategory.Design, "DESIGN"),
        (CreditCategory.Art, "ART"),
        (CreditCategory.Audio, "AUDIO"),
        (CreditCategory.QA, "QUALITY ASSURANCE"),
        (CreditCategory.SpecialThanks, "SPECIAL THANKS"),
        (CreditCategory.Sponsors, "SPONSORS & SUPPORTERS"),
    };

    enum CreditCategory { Development, Design, Art, Audio, QA, SpecialThanks, Sponsors }

    abstract class CreditEntry { public CreditCategory Category; }
    class PersonEntry : CreditEntry { public string Title; public string Name; }
    class SponsorImageEntry : CreditEntry { public string SpritePath; public string Caption; }
    class TextBlockEntry : CreditEntry { public string Text; }

    /// <summary>
    /// Entries appear within their section in list order.
    /// </summary>
    static readonly List<CreditEntry> Data = new() {
        new PersonEntry { Category = CreditCategory.Development, Title = "Developer", Name = "Alex Carter" },
        new PersonEntry { Category = CreditCategory.Development, Title = "Developer", Name = "Sam Rivera" },
        new PersonEntry { Category = CreditCategory.Art,         Title = "Character Design", Name = "Jordan Lee" },
        new TextBlockEntry { Category = CreditCategory.SpecialThanks, Text =
            "We would like to extend our heartfelt thanks to members of GameDevTreff Frankfurt and Bochum. Your feedback have shaped this game in ways we never imagined." },
        new SponsorImageEntry { Category = CreditCategory.Sponsors, SpritePath = "Sprites/sponsor-placeholder", Caption = "Galactic Industries" },
    };

    /// <summary>
    /// Adds the game title and then each section. For every entry it adds an (element, text) pair
    /// to searchTargets so callers can search the credits.
    /// </summary>
    public static void Build(VisualElement container, List<(VisualElement el, string text)> searchTargets) {
        var title = new Label("Piperspace");
        title.AddToClassList("credits-game-title");
        container.Add(title);

        foreach (var (cat, label) in SectionOrder)
            BuildSection(container, cat, label, searchTargets);
    }

    static void BuildSection(VisualElement container, CreditCategory cat, string label, List<(VisualElement el, string text)> searchTargets) {
        var entries = Data.Where(e => e.Category == cat).ToList();
        if (entries.Count == 0) return;

        var header = new Label(label);
        header.AddToClassList("credits-category-header");
        container.Add(header);

        foreach (var entry in entries) {
            // An entry of any other subtype is not rendered and not added to searchTargets.
            switch (entry) {
                case PersonEntry p:         BuildPersonEntry(container, p, searchTargets); break;
                case SponsorImageEntry s:   BuildSponsorEntry(container, s, searchTargets); break;
                case TextBlockEntry t:      BuildTextEntry(container, t, searchTargets); break;
            }
        }
    }

    static void BuildPersonEntry(VisualElement container, PersonEntry p, List<(VisualElement, string)> searchTargets) {
        var el = new VisualElement();
        el.AddToClassList("credits-entry");

        var titleLabel = new Label(p.Title);
        titleLabel.AddToClassList("credits-entry-title");
        el.Add(titleLabel);

        var nameLabel = new Label(p.Name);
        nameLabel.AddToClassList("credits-entry-name");
        el.Add(nameLabel);

        container.Add(el);
        // A person is searchable by title and name joined with a space.
        searchTargets.Add((el, p.Title + " " + p.Name));
    }

    static void BuildSponsorEntry(VisualElement container, SponsorImageEntry s, List<(VisualElement, string)> searchTargets) {
        var el = new VisualElement();
        el.AddToClassList("credits-sponsor-entry");

        var img = new VisualElement();
        img.AddToClassList("credits-sponsor-logo");
        var sprite = Resources.Load<Sprite>(s.SpritePath);
        if (sprite != null) img.style.backgroundImage = new StyleBackground(sprite);
        el.Add(img);

        // The caption label is optional. A sponsor without a caption is still registered, with
        // empty search text.
        if (!string.IsNullOrEmpty(s.Caption)) {
            var lbl = new Label(s.Caption);
            lbl.AddToClassList("credits-sponsor-caption");
            el.Add(lbl);
        }

        container.Add(el);
        searchTargets.Add((el, s.Caption ?? ""));
    }

    static void BuildTextEntry(VisualElement container, TextBlockEntry t, List<(VisualElement, string)> searchTargets) {
        var label = new Label(t.Text);
        label.AddToClassList("credits-text-block");
        container.Add(label);
        // The whole text block is its search text.
        searchTargets.Add((label, t.Text));
    }
}
