/*
 * Builds and drives an in-game pause menu in UI Toolkit: a column of buttons, a side area that
 * shows one of two view panels, and a footer with a save notice and a mode label. Setup must run
 * before the other methods, since BuildInto creates the container and buttons they all read. Each
 * game action goes through an IMenuActions object, a GameMenuActions unless Configure replaces it.
 * doUpdate is polled from outside: Escape closes an open panel first and otherwise toggles the
 * menu, and while the menu is open it updates which buttons show and the mode text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class EscapeMenu : MonoBehaviour
{
    /// <summary>
    /// When false, doUpdate disables the save and load buttons, but only on frames when no panel is
    /// open.
    /// </summary>
    public bool saveLoadEnabled = true;

    private VisualElement uiRoot;
    private bool menuOpen = false;
    private VisualElement container;
    private VisualElement contentRow;
    private VisualElement panelArea;
    private LoadGamePanel loadGamePanel;
    private SettingsPanel settingsPanel;
    private Button loadBtn;
    private Button settingsBtn;
    /// <summary>
    /// Every top-level button in creation order; OpenPanel disables all but the one that opened the
    /// panel, and ClosePanel re-enables each of them.
    /// </summary>
    private readonly System.Collections.Generic.List<Button> allButtons = new();

    private MenuViewPanel activePanel;
    private Button activePanelBtn;
    private string activePanelOriginalText;
    /// <summary>
    /// Set by ClosePanel so that the delayed show scheduled by OpenPanel does nothing if the panel
    /// was closed before the delay ran out.
    /// </summary>
    private bool pendingShowCancelled = false;
    private IMenuActions actions = new GameMenuActions();

    private Label saveNotice;
    /// <summary>
    /// Counter that lets only the most recent save notice's timer hide it.
    /// </summary>
    private int saveNoticeGeneration;
    private UiPanel panel;

    /// <summary>
    /// Non-null only after Configure; then Awake builds no panel of its own, and SetMenuState skips
    /// the session-activity and controller calls.
    /// </summary>
    private VisualElement standaloneRoot;

    public void ApplyUiSettings()
    {
        // Skipped until BuildInto has set both elements.
        if (uiRoot != null && container != null) HudFrame.ApplyToMenu(uiRoot, container);
    }
    
    /// <summary>
    /// Awake reads standaloneRoot, so the standalone path only applies if this runs before Awake.
    /// </summary>
    public void Configure(VisualElement root, IMenuActions menuActions) {
        standaloneRoot = root;
        actions = menuActions;
    }

    private void Awake() {
        if (standaloneRoot != null) return;
        // Needs a ScreenUIHolder on the same GameObject for its panel settings.
        panel = UiPanel.Create(transform, "EscapeMenuPanel", GetComponent<ScreenUIHolder>().panelSettings, 30);
        UiSkins.Register(UiSurface.EscapeMenu, panel);
    }

    private void OnDestroy()
    {
        UiSettings.Changed -= ApplyUiSettings;
    }

    public void Setup() {
        // Builds into the configured root if there is one, else into the panel's content; the
        // settings subscription follows so ApplyUiSettings always finds built elements.
        BuildInto(standaloneRoot ?? panel.content);
        UiSettings.Changed += ApplyUiSettings;
    }

    /// <summary>
    /// Shows the menu without SetMenuState, so menuOpen stays false and doUpdate neither refreshes
    /// nor hides it.
    /// </summary>
    public void ShowForTest()
    {
        container.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.Flex);
        saveNotice.AddToClassList("visible");
        var status = container.Q<Label>("status-value");
        status.AddToClassList("status-single");
        status.text = "Singleplayer";
    }

    private void BuildInto(VisualElement root) {
        uiRoot = root;
        container = new VisualElement();
        uiRoot.Add(container);
        // Reapplies the frame settings whenever the root's layout geometry changes.
        uiRoot.RegisterCallback<GeometryChangedEvent>(_ => ApplyUiSettings());

        container.AddToClassList("menu");
        container.AddToClassList("blackout");
        container.AddToClassList("escape-menu");

        var logo = new Label { text = "PIPERSPACE" };
        logo.AddToClassList("menu-logo");
        container.Add(logo);

        var divider = new VisualElement();
        divider.AddToClassList("menu-divider-tight");
        container.Add(divider);

        contentRow = new VisualElement();
        contentRow.AddToClassList("escape-menu-content");
        container.Add(contentRow);

        var buttonGroup = new VisualElement();
        buttonGroup.AddToClassList("menu-button-group");
        contentRow.Add(buttonGroup);

        panelArea = new VisualElement();
        panelArea.AddToClassList("escape-menu-panel-area");
        contentRow.Add(panelArea);

        // Both panels live in panelArea from the start; which one shows is controlled by the
        // "visible" class and Hide.
        loadGamePanel = new LoadGamePanel(actions);
        panelArea.Add(loadGamePanel);

        settingsPanel = new SettingsPanel();
        panelArea.Add(settingsPanel);

        var resumeButton = new Button { text = "Resume" };
        resumeButton.RegisterCallback<MouseUpEvent>(_ => {
            SetMenuState(false);
        });
        buttonGroup.Add(resumeButton);
        allButtons.Add(resumeButton);

        var unstuckButton = new Button { text = "Unstuck" };
        unstuckButton.RegisterCallback<MouseUpEvent>(_ => {
            SetMenuState(false);
            actions.Unstuck();
        });
        buttonGroup.Add(unstuckButton);
        allButtons.Add(unstuckButton);

        // The names "save", "load", "host" and "stophosting" are how doUpdate finds these buttons
        // with Q.
        var saveButton = new Button { text = "Save Game", name = "save" };
        saveButton.RegisterCallback<MouseUpEvent>(_ => {
            actions.Save(ShowSavedNotice);
        });
        buttonGroup.Add(saveButton);
        allButtons.Add(saveButton);

        loadBtn = new Button { text = "Load Game", name = "load" };
        loadBtn.RegisterCallback<MouseUpEvent>(_ => {
            // While its panel is open this button reads "Back", so a second click closes the
            // panel.
            if (activePanel == loadGamePanel) {
                ClosePanel();
            } else {
                // The list is refreshed before the panel becomes visible.
                OpenPanel(loadGamePanel, loadBtn, () => loadGamePanel.RefreshList());
            }
        });
        buttonGroup.Add(loadBtn);
        allButtons.Add(loadBtn);

        settingsBtn = new Button { text = "Settings" };
        settingsBtn.RegisterCallback<MouseUpEvent>(_ => {
            if (activePanel == settingsPanel) {
                ClosePanel();
            } else {
                OpenPanel(settingsPanel, settingsBtn);
            }
        });
        buttonGroup.Add(settingsBtn);
        allButtons.Add(settingsBtn);


        // doUpdate shows this only in singleplayer, and the End Hosting button only while hosting.
        var hostButton = new Button { text = "Begin Hosting" , name = "host" };
        hostButton.RegisterCallback<MouseUpEvent>(_ => {
            actions.StartHosting();
        });
        buttonGroup.Add(hostButton);
        allButtons.Add(hostButton);

        var stopHostingButton = new Button { text = "End Hosting", name = "stophosting" };
        stopHostingButton.RegisterCallback<MouseUpEvent>(_ => {
            actions.StopHosting();
        });
        buttonGroup.Add(stopHostingButton);
        allButtons.Add(stopHostingButton);

        var sep = new VisualElement();
        sep.AddToClassList("menu-divider");
        buttonGroup.Add(sep);

        var quitMenuButton = new Button { text = "Quit to Menu" };
        quitMenuButton.RegisterCallback<MouseUpEvent>(_ => {
            actions.QuitToMainMenu();
        });
        buttonGroup.Add(quitMenuButton);
        allButtons.Add(quitMenuButton);

        var quitGameButton = new Button { text = "Quit to Desktop" };
        quitGameButton.RegisterCallback<MouseUpEvent>(_ => {
            actions.QuitToDesktop();
        });
        buttonGroup.Add(quitGameButton);
        allButtons.Add(quitGameButton);

        var footer = new VisualElement();
        footer.AddToClassList("menu-footer");
        container.Add(footer);

        var footerLeft = new VisualElement();
        footerLeft.AddToClassList("menu-footer-left");
        footer.Add(footerLeft);
        footerLeft.Add(MakeSteamWishlistButton("https://store.steampowered.com/app/4057260/Piperspace/"));

        saveNotice = new Label("Game Saved");
        saveNotice.AddToClassList("escape-menu-save-notice");
        footer.Add(saveNotice);

        var footerRight = new VisualElement();
        footerRight.AddToClassList("menu-footer-right");
        footer.Add(footerRight);

        var status = new VisualElement();
        status.AddToClassList("menu-status");
        status.AddToClassList("escape-menu-status");
        status.Add(new Label { name = "status-key", text = "Mode:" });
        status.Add(new Label { name = "status-value" });
        footerRight.Add(status);

        // The menu starts hidden until SetMenuState(true).
        container.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.None);
    }

    private void OpenPanel(MenuViewPanel panel, Button btn, Action preShow = null) {
        // Only one panel can be open; closing the previous one first restores its button's text
        // and re-enables the buttons.
        if (activePanel != null) ClosePanel();

        pendingShowCancelled = false;
        activePanel = panel;
        activePanelBtn = btn;
        // Kept so ClosePanel can put back the label replaced by "Back".
        activePanelOriginalText = btn.text;

        contentRow.AddToClassList("has-panel");
        panelArea.AddToClassList("open");
        btn.AddToClassList("menu-button--active");
        btn.text = "Back";
        foreach (var b in allButtons) {
            if (b != btn) b.SetEnabled(false);
        }

        preShow?.Invoke();
        panel.pickingMode = PickingMode.Position;
        // The "visible" class is added 16 ms later; if ClosePanel runs in between,
        // pendingShowCancelled makes the callback skip it.
        panelArea.schedule.Execute(() => {
            if (!pendingShowCancelled) panel.AddToClassList("visible");
        }).StartingIn(16);
    }

    private void ClosePanel() {
        // SetMenuState(false) calls this on every close, so it returns early when no panel is
        // open.
        if (activePanel == null) return;

        pendingShowCancelled = true;
        contentRow.RemoveFromClassList("has-panel");
        panelArea.RemoveFromClassList("open");
        activePanel.Hide();
        activePanelBtn.RemoveFromClassList("menu-button--active");
        activePanelBtn.text = activePanelOriginalText;
        // Re-enables every button, including save and load; doUpdate's next pass applies
        // saveLoadEnabled again.
        foreach (var b in allButtons) {
            b.SetEnabled(true);
        }
        activePanel = null;
        activePanelBtn = null;
    }

    private VisualElement MakeSteamWishlistButton(string url) {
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

    private void ShowSavedNotice() {
        // Example: saves at 0 s and 1 s give generations 1 and 2; the first timer fires at 3 s,
        // sees 2 and leaves the notice, and the second hides it at 4 s.
        saveNoticeGeneration++;
        var gen = saveNoticeGeneration;
        saveNotice.AddToClassList("visible");
        saveNotice.schedule.Execute(() => {
            if (saveNoticeGeneration == gen) saveNotice.RemoveFromClassList("visible");
        }).StartingIn(3000);
    }

    public void doUpdate() {
        // Escape is ignored once the goal end sequence has started.
        if(InputFixed.GetKeyDown(KeyCode.Escape) && !PiperMain.p.game.world.data.goalData.endSequenceStarted) {
            if (activePanel != null) {
                ClosePanel();
            } else {
                SetMenuState(!menuOpen);
            }
        }
        // The rest only runs while the menu is open, so closed menus cost no queries.
        if(!menuOpen) return;

        bool isSingle = PiperMain.p.game.IsSinglePlayer();
        bool isHosting = PiperMain.p.game.IsHostingMP();
        bool isClient = PiperMain.p.game.IsClientInMP();
        container.Q<Button>("host").style.display = new StyleEnum<DisplayStyle>(isSingle ? DisplayStyle.Flex : DisplayStyle.None);
        container.Q<Button>("stophosting").style.display = new StyleEnum<DisplayStyle>(isHosting ? DisplayStyle.Flex : DisplayStyle.None);
        // Clients get no load button, and an open load panel is closed if the mode switches to
        // client.
        bool hasSaveFile = isSingle || isHosting;
        container.Q<Button>("load").style.display = new StyleEnum<DisplayStyle>(hasSaveFile ? DisplayStyle.Flex : DisplayStyle.None);
        if (!hasSaveFile && activePanel == loadGamePanel) ClosePanel();
        // Only without a panel, since OpenPanel has disabled these and enabling them here would
        // undo that.
        if (activePanel == null) {
            container.Q<Button>("save").SetEnabled(saveLoadEnabled);
            container.Q<Button>("load").SetEnabled(saveLoadEnabled);
        }

        var statusValue = container.Q<Label>("status-value");
        statusValue.EnableInClassList("status-single", isSingle);
        statusValue.EnableInClassList("status-hosting", isHosting);
        statusValue.EnableInClassList("status-client", isClient);

        // If more than one mode flag were true, the later check's text wins, so client overrides
        // hosting and hosting overrides singleplayer.
        if(isSingle) {
            statusValue.text = "Singleplayer";
        }
        if(isHosting) {
            statusValue.text = "Hosting server";
        }
        if(isClient) {
            statusValue.text = "Client joined";
        }
    }

    public void SetMenuState(bool state) {
        menuOpen = state;
        // In standalone use there is no game session to notify, so this and the controller call
        // are skipped.
        if (standaloneRoot == null) PiperMain.p.sessionActivity.OnMenuState(MenuId.Escape, state);
        // Closing the menu also closes any open panel and restores its button.
        if(!state) ClosePanel();
        container.style.display = new StyleEnum<DisplayStyle>(menuOpen ? DisplayStyle.Flex : DisplayStyle.None);
        if (standaloneRoot == null) FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }
}
