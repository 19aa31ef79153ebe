/*
 * Base class for in-world UI Toolkit screens. Awake fetches the UIDocument, OnEnable attaches the
 * stylesheet and builds the header, content and footer, and Update refreshes the header clock
 * every frame. Subclasses override BuildScreen and UpdateScreen. They also set the protected verb
 * and enabled fields, which the public properties expose for input prompts.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScreenController : MonoBehaviour {
    protected UIDocument doc;
    public StyleSheet styles;
    protected string leftClickVerb = "";
    protected string rightClickVerb = "";
    protected string scrollVerb = "";
    public PropBehaviour owner;
    protected bool leftClickEnabled;
    protected bool rightClickEnabled;
    protected bool scrollEnabled;
    public bool LeftClickEnabled => leftClickEnabled;
    public string LeftClickVerb => leftClickVerb;
    public bool RightClickEnabled => rightClickEnabled;
    public string RightClickVerb => rightClickVerb;
    public bool ScrollEnabled => scrollEnabled;
    public string ScrollVerb => scrollVerb;

    protected double shipLaunchTime;
    protected double currentTime;

    private void Awake() {
        doc = GetComponent<UIDocument>();
        // Start time plus a fixed offset; UpdateScreen later reads the sum as Unix seconds.
        shipLaunchTime = Time.time + 2.3652e9;
    }

    private void OnEnable() {
        doc.rootVisualElement.styleSheets.Add(styles);
        BuildScreen();
    }
    private void Update() {
        UpdateScreen();
    }

    public virtual void resetVisualisation(bool isNewlyPlacedByPlayer) {
    }

    public virtual void PrepareForPool() {
    }
    protected virtual void BuildScreen(string screenName = "") {
        doc.rootVisualElement.AddToClassList("screen");
        BuildHeader();
        BuildContent();
        BuildFooter(screenName);
    }
    protected void BuildContent() {
        // Named so that subclasses can find it with Q and fill it.
        VisualElement content = new VisualElement() { name = "content" };
        content.AddToClassList("content");
        doc.rootVisualElement.Add(content);
    }
    protected void BuildHeader() {
        VisualElement header = new VisualElement();
        header.AddToClassList("header");
        doc.rootVisualElement.Add(header);
        //static text
        header.Add(new Label() { text = "ship OS v3.541125" });
        //Get Current world time
        VisualElement shipDate = new Label() { name = "shipdate", text = "date string" };
        shipDate.AddToClassList("right-justify");
        header.Add(shipDate);
    }

    protected void BuildFooter(string screenName = "") {
        VisualElement footer = new VisualElement();
        footer.AddToClassList("footer");
        doc.rootVisualElement.Add(footer);
        footer.Add(new Label() { text = screenName });
    }

    public virtual void BasicInteraction(InteractionMode mode, SCInputButton button) {
        ;
    }
    protected virtual void UpdateScreen() {
        // The clock is the start time plus a fixed underway offset plus game ticks converted to
        // seconds. It is truncated to whole seconds before formatting as hour:minute
        // day/month/year.
        currentTime = shipLaunchTime + Constants.timeAlreadyUnderway + (PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND);
        System.DateTimeOffset dt = System.DateTimeOffset.FromUnixTimeSeconds((long)currentTime);
        string gameDate = dt.ToString("hh:mm dd/MM/yyyy");
        doc.rootVisualElement.Q<Label>("shipdate").text = gameDate;
    }
}
