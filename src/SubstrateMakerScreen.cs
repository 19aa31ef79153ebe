/*
 * Builds and refreshes a status screen for substrate production, with one view shown while a
 * substrate is being built and another shown once at least one substrate is available. Each
 * UpdateScreen call asks PropLogic how many substrates are available, shows exactly one of the two
 * views, and refreshes the effort readouts, blinking banner, progress ring and countdown only
 * while building. A one-way flag adds an extra stylesheet once claimed substrates pass a threshold
 * and tells the ring to switch palettes. resetVisualisation clears that flag. The nested ring
 * element draws itself from its progress value and repaints whenever that value is set.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// Interface for the substrate collector.
public class SubstrateMakerScreen : ScreenController
{
    /// <summary>
    /// Added to the root's stylesheets once substratesClaimed is strictly greater than
    /// Constants.FINAL_SUBSTRATE; when null, no stylesheet is added and the ring keeps its normal
    /// colours.
    /// </summary>
    public StyleSheet finalStyles;
    /// <summary>
    /// Stays true after the stylesheet is added, so the sheet is added once; its value is copied
    /// into the ring's finalTheme on every update.
    /// </summary>
    private bool appliedFinalStyles;
    private VisualElement buildingView;
    private VisualElement completeView;
    private Label statusBanner;

    private CircularProgress progressRing;
    private VisualElement effortStack;
    private StatReadoutElement minEffortReadout;
    private StatReadoutElement currentEffortReadout;
    private StatReadoutElement capEffortReadout;

    private Label timeValue;
    /// <summary>
    /// Accumulates frame time between banner blinks; see the blink step in UpdateScreen.
    /// </summary>
    private float blinkTimer;

    protected override void BuildScreen(string screenName = "")
    {
        // The base is always given "substrate.status", whatever screenName was passed in; both
        // views go into the same "content" element and UpdateScreen decides which one displays.
        base.BuildScreen("substrate.status");
        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("substrate-building");
        BuildBuildingView(content);
        BuildCompleteView(content);
    }

    private void BuildBuildingView(VisualElement content)
    {
        buildingView = new VisualElement();
        buildingView.AddToClassList("substrate-view");
        content.Add(buildingView);

        statusBanner = new Label { text = "Substrate construction in progress" };
        statusBanner.AddToClassList("substrate-banner");
        buildingView.Add(statusBanner);

        var body = new VisualElement();
        body.AddToClassList("substrate-body");
        buildingView.Add(body);

        var left = new VisualElement();
        left.AddToClassList("substrate-left");
        body.Add(left);

        progressRing = new CircularProgress();
        progressRing.AddToClassList("substrate-ring");
        left.Add(progressRing);

        var right = new VisualElement();
        right.AddToClassList("substrate-right");
        body.Add(right);

        effortStack = new VisualElement();
        effortStack.AddToClassList("substrate-effort-stack");
        right.Add(effortStack);

        minEffortReadout = new StatReadoutElement("Minimum Effort", "0");
        currentEffortReadout = new StatReadoutElement("Effort Applied", "0");
        capEffortReadout = new StatReadoutElement("Effort Cap", "0");
        minEffortReadout.AddToClassList("stat-readout-compact");
        currentEffortReadout.AddToClassList("stat-readout-compact");
        capEffortReadout.AddToClassList("stat-readout-compact");
        // Added in cap, applied, minimum order, so the effort cap sits first in the stack and the
        // minimum last.
        effortStack.Add(capEffortReadout);
        effortStack.Add(currentEffortReadout);
        effortStack.Add(minEffortReadout);

        var timeBlock = new VisualElement();
        timeBlock.AddToClassList("substrate-time-block");
        buildingView.Add(timeBlock);

        var timeTitle = new Label { text = "Time until completion" };
        timeTitle.AddToClassList("substrate-time-title");
        timeBlock.Add(timeTitle);

        // Starts empty and is filled by UpdateScreen on each frame spent building.
        timeValue = new Label { text = "" };
        timeValue.AddToClassList("substrate-time-value");
        timeBlock.Add(timeValue);
    }

    private void BuildCompleteView(VisualElement content)
    {
        completeView = new VisualElement();
        completeView.AddToClassList("substrate-view");
        content.Add(completeView);

        var label = new Label { text = "SUBSTRATE READY FOR COLLECTION" };
        label.AddToClassList("substrate-complete-label");
        completeView.Add(label);
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        // Clearing the flag lets the next UpdateScreen run the threshold check again.
        appliedFinalStyles = false;
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();

        var world = PiperMain.p.game.world;
        var activeSubstrates = PropLogic.getAvailableSubstrates(world);
        // Any positive count of available substrates switches the screen to the complete view.
        var substrateReady = activeSubstrates > 0;
        if (
            !appliedFinalStyles &&
            world.data.goalData.substratesClaimed > Constants.FINAL_SUBSTRATE &&
            finalStyles != null
        )
        {
            appliedFinalStyles = true;
            doc.rootVisualElement.styleSheets.Add(finalStyles);
        }
        progressRing.finalTheme = appliedFinalStyles;

        // The two views are mutually exclusive: exactly one has Flex display at a time.
        buildingView.style.display =
            substrateReady ? DisplayStyle.None : DisplayStyle.Flex;
        completeView.style.display =
            substrateReady ? DisplayStyle.Flex : DisplayStyle.None;
        // While the complete view shows, the effort readouts, banner, blink timer, ring and
        // countdown are left as they were.
        if (substrateReady) return;

        var effortShortfall = UpdateEffortStack(world);
        statusBanner.text = effortShortfall
            ? "Insufficient effort to continue process"
            : "Substrate construction in progress";
        // The "halted" class follows the shortfall flag, so the banner's styling can change as
        // well as its text.
        statusBanner.EnableInClassList("halted", effortShortfall);

        // Subtracting 0.5 instead of zeroing keeps the leftover time. At 60 fps (about 0.0167 s
        // per frame) the banner toggles every 30 frames without drifting, alternating opacity
        // between 1 and 0.15 whether or not the process is halted.
        blinkTimer += Time.deltaTime;
        if (blinkTimer >= 0.5f)
        {
            blinkTimer -= 0.5f;
            blinkVisible = !blinkVisible;
            statusBanner.style.opacity = blinkVisible ? 1f : 0.15f;
        }

        var nextCompletion = PropLogic.GetNextSubstrateCompletion(world);
        // The ring and the label both use the clamped value, so 1.3 shows as 100% and -0.2 as 0%;
        // 0.456 rounds to 46%.
        progressRing.progress = Mathf.Clamp01(nextCompletion);
        // This label is the child named "percent" that the CircularProgress constructor adds.
        var percent = progressRing.Q<Label>("percent");
        percent.text =
            $"{Mathf.RoundToInt(Mathf.Clamp01(nextCompletion) * 100f)}%";

        // A shortfall replaces the countdown with "HALTED" instead of a time.
        timeValue.text = effortShortfall
            ? "HALTED"
            : Utils.formatSecondsAsTime(
                PropLogic.GetSecondsUntilNextSubstrate(world)
            );
    }

    /// <summary>
    /// Sets all three readouts back to Normal and unhighlighted, then marks exactly one of them.
    /// Below the minimum, the applied readout shows a warning; above the cap, the cap is
    /// highlighted; otherwise the applied value is highlighted. For example, with minimum 10 and
    /// cap 50, an effort of 5 warns and returns true, 60 highlights the cap, and 10 or 50 highlight
    /// the applied value. Only the shortfall is returned.
    /// </summary>
    private bool UpdateEffortStack(World world)
    {
        var buildData = PropLogic.GetCurrentSubstrateBuildData(world);
        var currentEffort = PropLogic.calculateSubstrateEffort(world);
        minEffortReadout.Value = $"{buildData.minEffort}";
        currentEffortReadout.Value = $"{currentEffort}";
        capEffortReadout.Value = $"{buildData.effortCap}";
        minEffortReadout.SetState(StatReadoutState.Normal);
        minEffortReadout.SetHighlighted(false);
        currentEffortReadout.SetState(StatReadoutState.Normal);
        currentEffortReadout.SetHighlighted(false);
        capEffortReadout.SetState(StatReadoutState.Normal);
        capEffortReadout.SetHighlighted(false);

        var effortShortfall = currentEffort < buildData.minEffort;
        var cap = currentEffort > buildData.effortCap;
        if (effortShortfall)
            currentEffortReadout.SetState(StatReadoutState.Warning);
        else if (cap) capEffortReadout.SetHighlighted(true);
        else currentEffortReadout.SetHighlighted(true);
        
        return effortShortfall;
    }

    /// <summary>
    /// Starts true, so the first toggle after 0.5 s dims the banner to 0.15.
    /// </summary>
    private bool blinkVisible = true;

    /// Ring around the substrate counter, fills over time as the collector gets closer to crystallising new substrate.
    private class CircularProgress : VisualElement
    {
        /// <summary>
        /// The dark track and bright fill are used normally; the Final pair replaces them when
        /// finalTheme is true.
        /// </summary>
        private static readonly Color TrackColor =
            new Color(0f, 0.25f, 0f);

        private static readonly Color FillColor =
            new Color(0.678f, 1f, 0f);

        private static readonly Color FinalTrackColor =
            new Color(0.15f, 0.05f, 0.25f);

        private static readonly Color FinalFillColor =
            new Color(0.66f, 0.40f, 1f);
        
        private float _progress;

        public bool finalTheme = false;
        /// <summary>
        /// The setter calls MarkDirtyRepaint, so Draw runs again with the new value; UpdateScreen
        /// sets this on every building frame.
        /// </summary>
        public float progress {
            get => _progress;
            set { _progress = value; MarkDirtyRepaint(); }
        }

        public CircularProgress()
        {
            // Draw is hooked into mesh generation, and the percent label is added as a child for
            // UpdateScreen to find by name.
            generateVisualContent += Draw;
            var percent = new Label { name = "percent" };
            percent.AddToClassList("substrate-percent");
            Add(percent);
        }

        private void Draw(MeshGenerationContext ctx)
        {
            var width = resolvedStyle.width;
            var height = resolvedStyle.height;
            // Nothing is drawn until layout has given the element a positive size.
            if (width <= 0f || height <= 0f) return;
            var painter = ctx.painter2D;
            var center = new Vector2(width * 0.5f, height * 0.5f);
            const float thickness = 10f;
            // The radius is inset by the stroke thickness. For example, a 200×160 element gives 80
            // - 10 = 70, and because the 10-unit stroke is centred on the path, 5 units of margin
            // remain.
            var radius = Mathf.Min(width, height) * 0.5f - thickness;

            painter.lineWidth = thickness;
            painter.lineCap = LineCap.Round;
            painter.strokeColor = finalTheme ? FinalTrackColor : TrackColor;
            painter.BeginPath();
            // The track is a full circle drawn under the fill.
            painter.Arc(
                center,
                radius,
                Angle.Degrees(0f),
                Angle.Degrees(360f),
                ArcDirection.Clockwise
            );
            painter.Stroke();

            // Near-zero progress draws no fill, since a round-capped arc of almost no length would
            // still paint a dot.
            if (_progress <= 0.001f) return;

            painter.strokeColor = finalTheme ? FinalFillColor : FillColor;
            painter.BeginPath();
            // The fill starts at -90°, the top in the y-down UI space, and runs clockwise;
            // progress 0.25 ends at 0°, the right side, and 1 closes the circle.
            painter.Arc(
                center,
                radius,
                Angle.Degrees(-90f),
                Angle.Degrees(-90f + 360f * _progress),
                ArcDirection.Clockwise
            );
            painter.Stroke();
        }
    }
}
