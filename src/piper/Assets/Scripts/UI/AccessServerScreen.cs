/*
 * Shows an access server's progress toward raising its sector's access level to the maximum of 7.
 * BuildScreen creates a sector header and two sibling views: an in-progress view with a status
 * banner, a progress ring, three effort readouts and a countdown, and a completion view.
 * UpdateScreen displays exactly one of the two views each time it runs. Below level 7,
 * UpdateScreen reads the sector from the owning prop through an unsafe pointer. UpdateEffortStack
 * then colours the readouts and reports whether effort is below the minimum, and that result
 * switches the banner and countdown into a halted state. CircularProgress draws the ring itself
 * with the vector painter.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class AccessServerScreen : ScreenController {
    private Label              sectorLabel;
    private VisualElement      buildingView;
    private VisualElement      completeView;
    private Label              statusBanner;
    private CircularProgress   progressRing;
    private VisualElement      effortStack;
    private StatReadoutElement minEffortReadout;
    private StatReadoutElement currentEffortReadout;
    private StatReadoutElement capEffortReadout;
    private Label              timeValue;
    /// <summary>
    /// Time since the last banner blink toggle, in seconds; it only advances while the sector is
    /// incomplete.
    /// </summary>
    private float              blinkTimer;

    /// <summary>
    /// Starts true, so the first toggle dims the banner.
    /// </summary>
    private bool blinkVisible = true;

    protected override void BuildScreen(string screenName = "") {
        // The screenName argument is ignored; the base always receives this screen's fixed key.
        base.BuildScreen("access.status");

        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("substrate-building");

        sectorLabel = new Label { text = "Sector" };
        sectorLabel.AddToClassList("substrate-time-title");
        content.Add(sectorLabel);

        BuildBuildingView(content);
        BuildCompleteView(content);
    }

    private void BuildBuildingView(VisualElement content) {
        buildingView = new VisualElement();
        buildingView.AddToClassList("substrate-view");
        content.Add(buildingView);

        statusBanner = new Label { text = "Access level increasing" };
        statusBanner.AddToClassList("substrate-banner");
        buildingView.Add(statusBanner);

        var divider = new VisualElement();
        divider.AddToClassList("substrate-body");
        buildingView.Add(divider);

        var left = new VisualElement();
        left.AddToClassList("substrate-left");
        divider.Add(left);

        progressRing = new CircularProgress();
        progressRing.AddToClassList("substrate-ring");
        left.Add(progressRing);

        var right = new VisualElement();
        right.AddToClassList("substrate-right");
        divider.Add(right);

        effortStack = new VisualElement();
        effortStack.AddToClassList("substrate-effort-stack");
        right.Add(effortStack);

        minEffortReadout     = new StatReadoutElement("Minimum Effort", "0");
        currentEffortReadout = new StatReadoutElement("Effort Applied", "0");
        capEffortReadout     = new StatReadoutElement("Effort Cap", "0");

        minEffortReadout.AddToClassList("stat-readout-compact");
        currentEffortReadout.AddToClassList("stat-readout-compact");
        capEffortReadout.AddToClassList("stat-readout-compact");

        // Children are added as cap, applied, minimum, so the applied value sits between its two
        // limits in the stack.
        effortStack.Add(capEffortReadout);
        effortStack.Add(currentEffortReadout);
        effortStack.Add(minEffortReadout);

        var timeBlock = new VisualElement();
        timeBlock.AddToClassList("substrate-time-block");
        buildingView.Add(timeBlock);

        var timeTitle = new Label { text = "Time until next level" };
        timeTitle.AddToClassList("substrate-time-title");
        timeBlock.Add(timeTitle);

        // Left empty until the first UpdateScreen fills it with a countdown or HALTED.
        timeValue = new Label { text = "" };
        timeValue.AddToClassList("substrate-time-value");
        timeBlock.Add(timeValue);
    }

    private void BuildCompleteView(VisualElement content) {
        completeView = new VisualElement();
        completeView.AddToClassList("substrate-view");
        content.Add(completeView);

        var completeLabel = new Label { text = "SECTOR FULLY UNLOCKED" };
        completeLabel.AddToClassList("substrate-complete-label");
        completeView.Add(completeLabel);
    }

    protected override unsafe void UpdateScreen() {
        base.UpdateScreen();
        World world = PiperMain.p.game.world;
        // The prop is reached through a raw pointer, which is why this method is unsafe. The
        // pointer is used only within this call and is passed on to the PropLogic helpers.
        Prop* prop = owner.propHandle.p;
        SectorId sector = prop->data.accessServer.sector;
        int level = world.getSectorAccessLevel(sector);

        // Example: level 3 reads "Level 3 → 4", while level 7 reads "Level 7 / 7".
        sectorLabel.text = level >= 7
            ? $"{Constants.sectorNames[(int)sector]} — Level {level} / 7"
            : $"{Constants.sectorNames[(int)sector]} — Level {level} → {level + 1}";

        // At level 7 only the completion view is displayed, and the method returns before any
        // effort lookup. So UpdateEffortStack and the config table are only indexed with levels
        // below 7.
        bool complete = level >= 7;
        buildingView.style.display = complete ? DisplayStyle.None : DisplayStyle.Flex;
        completeView.style.display = complete ? DisplayStyle.Flex : DisplayStyle.None;

        if (complete) return;

        bool halted = UpdateEffortStack(world, prop, sector, level);

        statusBanner.text = halted ? "Insufficient effort to continue process" : "Access level increasing";
        // The halted class is set or cleared on every update, so it goes away as soon as effort
        // reaches the minimum again.
        statusBanner.EnableInClassList("halted", halted);

        blinkTimer += Time.deltaTime;
        // Every 0.5 s of accumulated frame time flips opacity between 1 and 0.15. Subtracting 0.5
        // instead of zeroing keeps the leftover, so a 0.52 s total leaves 0.02 toward the next
        // flip. The banner blinks whether or not the process is halted.
        if (blinkTimer >= 0.5f) {
            blinkTimer -= 0.5f;
            blinkVisible = !blinkVisible;
            statusBanner.style.opacity = blinkVisible ? 1f : 0.15f;
        }

        float completion = PropLogic.GetAccessServerCompletion(world, prop);
        // Completion is clamped to 0..1 for both the ring and the text; for example, 0.456 draws
        // just under half a ring and shows 46%, and 1.3 shows 100%.
        progressRing.progress = Mathf.Clamp01(completion);
        // This is the percent label that CircularProgress creates in its constructor.
        progressRing.Q<Label>("percent").text =
            $"{Mathf.RoundToInt(Mathf.Clamp01(completion) * 100f)}%";

        // While halted, the countdown shows HALTED instead of asking PropLogic for the seconds to
        // the next level.
        timeValue.text = halted
            ? "HALTED"
            : Utils.formatSecondsAsTime(
                PropLogic.GetSecondsUntilNextAccessLevel(world, prop));
    }

    /// <summary>
    /// Writes the minimum, applied and cap values and resets all three readouts to normal and
    /// unhighlighted. It then marks exactly one of them: a warning on the applied value when below
    /// minimum, a highlight on the cap when effort exceeds it, otherwise a highlight on the applied
    /// value. Returns true only when effort is below the minimum; over-cap effort returns false and
    /// does not halt the process.
    /// </summary>
    private unsafe bool UpdateEffortStack(World world, Prop* prop, SectorId sector, int level) {
        AccessServerLevelConfig config = Constants.accessServerLevelConfigs[(int)sector][level];
        int effort = PropLogic.calculateDecrypterEffort(world, prop);

        minEffortReadout.Value     = $"{config.minEffort}";
        currentEffortReadout.Value = $"{effort}";
        capEffortReadout.Value     = $"{config.effortCap}";

        minEffortReadout.SetState(StatReadoutState.Normal);
        minEffortReadout.SetHighlighted(false);

        currentEffortReadout.SetState(StatReadoutState.Normal);
        currentEffortReadout.SetHighlighted(false);

        capEffortReadout.SetState(StatReadoutState.Normal);
        capEffortReadout.SetHighlighted(false);

        // Example with minEffort 10 and effortCap 50: effort 4 warns on the applied value and
        // returns true, effort 60 highlights the cap and returns false, and effort 30 highlights
        // the applied value and returns false. The below-minimum check runs first, so it wins if
        // both flags are set.
        bool belowMin = effort < config.minEffort;
        bool overCap  = effort > config.effortCap;

        if (belowMin) {
            currentEffortReadout.SetState(StatReadoutState.Warning);
            return belowMin;
        }

        if (overCap) {
            capEffortReadout.SetHighlighted(true);
            return belowMin;
        }

        currentEffortReadout.SetHighlighted(true);

        return belowMin;
    }

    /// <summary>
    /// Ring-shaped progress indicator with a centred percent label. Setting progress requests a
    /// repaint, and Draw rebuilds the arcs from the current size and value.
    /// </summary>
    private class CircularProgress : VisualElement {
        private float _progress;

        public float progress {
            get => _progress;
            set {
                _progress = value;
                // Without marking the element dirty, generateVisualContent would not rerun and the
                // ring would keep its old arc.
                MarkDirtyRepaint();
            }
        }

        public CircularProgress() {
            generateVisualContent += Draw;

            var label = new Label { name = "percent" };
            label.AddToClassList("substrate-percent");
            Add(label);
        }

        private void Draw(MeshGenerationContext ctx) {
            float w = resolvedStyle.width;
            float h = resolvedStyle.height;
            // Nothing is drawn until layout gives the element a positive width and height.
            if (w <= 0 || h <= 0) return;

            const float thickness = 10f;
            var painter = ctx.painter2D;
            var center  = new Vector2(w / 2f, h / 2f);
            // Example: a 120×100 element gives centre (60, 50) and radius 100/2 − 10 = 40, which
            // keeps the 10-unit stroke inside the shorter side.
            float radius = Mathf.Min(w, h) / 2f - thickness;

            painter.lineWidth = thickness;
            painter.lineCap   = LineCap.Round;

            // Background ring (full circle, darker)
            painter.strokeColor = new Color(0f, 0.25f, 0f);
            painter.BeginPath();
            painter.Arc(center, radius, 0f, 360f);
            painter.Stroke();

            // Progress arc (lime green, clockwise from 12 o'clock)
            if (_progress > 0.001f) {
                painter.strokeColor = new Color(0.678f, 1f, 0f);
                painter.BeginPath();
                // Angles are in degrees with -90 at the top. Progress 0.25 ends at 0 (3 o'clock),
                // and 1.0 ends at 270, closing the circle. Values at or below 0.001 skip the arc,
                // so the round caps leave no dot at zero.
                painter.Arc(
                    center, radius,
                    startAngle : -90f,
                    endAngle   : -90f + 360f * _progress);
                painter.Stroke();
            }
        }
    }
}
