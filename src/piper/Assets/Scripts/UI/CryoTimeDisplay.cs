/*
 * Shows the cryogenics life-cycle text from ShipVoyage and a "No issues found" label whose colour
 * alternates between two greens. A DOTween tween started in BuildScreen drives alpha, and
 * UpdateScreen reads it to pick the colour.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>Displays the estimated date of cryogenic failure with a blinking status warning.</summary>
public class CryoTimeDisplay : ScreenController {
    private StatReadoutElement cryoLifeCycleReadout;
    private Tween              blinkTween;
    /// <summary>
    /// Written only by the tween, in the range 0 to 255. It serves as a threshold input, not as an
    /// opacity.
    /// </summary>
    private float              alpha;

    protected override void BuildScreen(string screenName = "") {
        base.BuildScreen("cryo.lifecycle");

        var content = doc.rootVisualElement.Q<VisualElement>("content");

        cryoLifeCycleReadout = new StatReadoutElement("Expected cryogenics life cycle", "4,999,999,999");
        cryoLifeCycleReadout.SetState(StatReadoutState.Normal);
        content.Add(cryoLifeCycleReadout);

        var status = new Label { name = "noIssuesWarning", text = "No issues found" };
        status.AddToClassList("blink");
        content.Add(status);

        // A loop count of -1 repeats forever, and Yoyo runs 0→255 and then back, 0.5 s each way,
        // so alpha crosses 125 once per half-second leg.
        blinkTween = DOTween.To(x => alpha = x, 0, 255, .5f).SetLoops(-1, LoopType.Yoyo);
        blinkTween.Play();
    }

    protected override void UpdateScreen() {
        base.UpdateScreen();

        cryoLifeCycleReadout.Value = ShipVoyage.CryoFailureText;

        Color lawnGreen = Color.lawnGreen;
        Color darkGreen = Color.darkGreen;
        // Below 125 the label is lawn green, otherwise dark green, so the colour changes about
        // twice per second. The label is looked up by name on every update.
        doc.rootVisualElement.Q<Label>("noIssuesWarning").style.color =
            new StyleColor(alpha < 125f ? lawnGreen : darkGreen);
    }
}
