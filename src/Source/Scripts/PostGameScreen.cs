using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

// The post-game screen: an arrival hold while the ship arrives, the journey
// summary, a quiet "press Esc for the main menu" prompt, and then the end
// credits rolling up the right side — navigable with the arrow keys and a
// filter you can type.
public class PostGameScreen : MonoBehaviour
{
    /// <summary>
    /// Shown as a subtitle for ArrivalHoldSeconds; the journey summary waits until the subtitles go
    /// idle.
    /// </summary>
    private const string ArrivalText = "The ship has arrived.";
    private const float ArrivalHoldSeconds = 4f;
    /// <summary>
    /// Real seconds between stat reveals. With three rows, the Esc prompt and the credits start 2.4
    /// s after the arrival hold ends, because the wait also follows the last row.
    /// </summary>
    private const float StatRevealInterval = 0.8f;

    private UiPanel panel;
    private VisualElement uiRoot;
    private VisualElement[] frameLayers;
    private SubtitleElement subtitles;
    private CreditsRollElement credits;
    private InteractionPromptElement menuPrompt;
    private readonly List<VisualElement> statRows = new List<VisualElement>();

    /// <summary>
    /// The panel and its HUD regions are built here so that Setup can look up "Layer1".."Layer3"
    /// and the named regions.
    /// </summary>
    private void Awake()
    {
        panel = UiPanel.Create(transform, "PostGamePanel",
            GetComponent<ScreenUIHolder>().panelSettings, 0);
        HudRegions.Build(panel.content);
        UiSkins.Register(UiSurface.PostGame, panel);
    }

    /// <summary>
    /// Call once per screen. Each call adds a new set of elements, appends more rows to statRows
    /// and starts another intro.
    /// </summary>
    public void Setup()
    {
        uiRoot = panel.content;

        frameLayers = new[]
        {
            uiRoot.Q<VisualElement>("Layer1"),
            uiRoot.Q<VisualElement>("Layer2"),
            uiRoot.Q<VisualElement>("Layer3"),
        };
        // Reapplied on every layout change so the frame follows resizes and resolution changes.
        uiRoot.RegisterCallback<GeometryChangedEvent>(_ => HudFrame.ApplyToLayers(uiRoot, frameLayers));

        // Sets or clears the class, so the font size always matches the current setting.
        uiRoot.EnableInClassList("hud-font-normal",
            PiperMain.p.settings.hudFontSize == HudFontSize.Normal);

        // Subtitles, bottom-centre.
        subtitles = new SubtitleElement();
        uiRoot.Q<VisualElement>("bottom-center").Add(subtitles);

        // The journey summary, on the left: how long the trip took, how
        // many humans survived, and how many died.
        BuildStats(uiRoot.Q<VisualElement>("full-left"), PiperMain.p.postGameStats);

        // The end credits, on the right.
        credits = new CreditsRollElement();
        uiRoot.Q<VisualElement>("full-right").Add(credits);

        // Esc hint, bottom-left.
        VisualElement bottomLeft = uiRoot.Q<VisualElement>("bottom-left");
        bottomLeft.style.alignItems = Align.Center;
        bottomLeft.style.justifyContent = Justify.Center;
        menuPrompt = new InteractionPromptElement { name = "prompt-main-menu" };
        menuPrompt.icon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/keyboard_escape");
        menuPrompt.setAction("Main Menu", true, "", false);
        // Hidden until PlayIntro adds "visible", after the last stat row.
        menuPrompt.AddToClassList("post-game-fade");
        bottomLeft.Add(menuPrompt);

        // StartCoroutine needs this GameObject to be active.
        StartCoroutine(PlayIntro());
    }

    private void BuildStats(VisualElement parent, PostGameStats stats)
    {
        var box = new VisualElement();
        box.AddToClassList("post-game-stats");
        parent.Add(box);

        AddStat(box, "JOURNEY LENGTH", Utils.formatSecondsAsTimeCompact(stats.journeySeconds));
        // "N0" adds group separators in the current culture, for example 12345 becomes "12,345".
        AddStat(box, "HUMANS SURVIVED", stats.humansSurvived.ToString("N0"));
        AddStat(box, "TIMES DIED", stats.deaths.ToString("N0"));
    }

    private void AddStat(VisualElement parent, string key, string value)
    {
        var row = new VisualElement();
        row.AddToClassList("post-game-stat");
        // Starts hidden — the intro coroutine (PlayIntro) reveals each row
        // one at a time, in order, once the arrival hold has played out.
        row.AddToClassList("post-game-fade");
        var keyLabel = new Label(key);
        keyLabel.AddToClassList("post-game-stat-key");
        row.Add(keyLabel);
        var valueLabel = new Label(value);
        valueLabel.AddToClassList("post-game-stat-value");
        row.Add(valueLabel);
        parent.Add(row);
        // The order of this list is the order in which PlayIntro reveals the rows.
        statRows.Add(row);
    }

    public void ShowSubtitle(string text, float holdSeconds)
    {
        subtitles.Show(text, holdSeconds);
    }

    public void ClearSubtitles()
    {
        subtitles.Clear();
    }

    public bool SubtitlesIdle => subtitles.IsIdle;

    private IEnumerator PlayIntro()
    {
        // The arrival hold.
        ShowSubtitle(ArrivalText, ArrivalHoldSeconds);
        yield return new WaitUntil(() => subtitles.IsIdle);

        // The journey summary fades in after the arrival hold, one stat at a
        // time.
        foreach (VisualElement row in statRows)
        {
            row.AddToClassList("visible");
            // Uses realtime so the reveal still runs when timeScale is 0.
            yield return new WaitForSecondsRealtime(StatRevealInterval);
        }

        menuPrompt.AddToClassList("visible");
        credits.StartRolling();
    }

    /// <summary>
    /// Driven by the owner each frame. Unscaled delta keeps the credits scrolling while the game is
    /// paused.
    /// </summary>
    public void doUpdate()
    {
        subtitles.Tick();
        credits.Tick(Time.unscaledDeltaTime);
        HandleInput();
    }

    private void HandleInput()
    {
        // Esc is handled before the credits roll, so the player can leave during the arrival hold.
        // If a search is active, the first Esc clears it and the next one goes to the menu. The
        // return stops arrows and typing from acting in the same frame.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (credits.Query.Length > 0)
            {
                credits.ClearSearch();
            }
            else
            {
                PiperMain.p.goToMainMenu();
            }
            return;
        }

        // Arrows and typing do nothing until PlayIntro has started the credits.
        if (!credits.IsRolling)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            credits.Cycle(-1);
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            credits.Cycle(1);
        }

        // Raw keystrokes, so letters and digits can drive the search.
        string typed = Input.inputString;
        // inputString can hold several characters in one frame, and they are applied in order.
        // Only backspace, letters, digits and space are used; Enter and punctuation are dropped.
        for (int i = 0; i < typed.Length; i++)
        {
            char c = typed[i];
            if (c == '\b')
            {
                credits.Backspace();
            }
            else if (char.IsLetterOrDigit(c) || c == ' ')
            {
                credits.Type(c);
            }
        }
    }
}
