/*
 * Shows ship time remaining until arrival and the cryogenic failure text from ShipVoyage,
 * refreshed on every UpdateScreen.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>Displays remaining ship time and estimated cryogenic failure date.</summary>
public class CryoFailureScreen : ScreenController {
    private StatReadoutElement shipTimeReadout;
    private StatReadoutElement cryoFailureReadout;

    protected override void BuildScreen(string screenName = "") {
        base.BuildScreen("cryo.status");

        var content = doc.rootVisualElement.Q<VisualElement>("content");

        shipTimeReadout = new StatReadoutElement("Remaining ship time", "4,999,999,999");
        content.Add(shipTimeReadout);

        cryoFailureReadout = new StatReadoutElement("Time until cryogenic failure", "4,999,999,999");
        cryoFailureReadout.SetState(StatReadoutState.Warning);
        content.Add(cryoFailureReadout);
    }

    protected override void UpdateScreen() {
        base.UpdateScreen();

        var arrival = ShipVoyage.EstimateArrival();
        shipTimeReadout.Value = Utils.formatSecondsAsTime(arrival.ShipTimeUntilArrival);

        cryoFailureReadout.Value = ShipVoyage.CryoFailureText;
        // The Warning state set in BuildScreen is only initial; each update recomputes it and
        // drops to Normal when cryo failure will never happen.
        cryoFailureReadout.SetState(ShipVoyage.CryoFailureNever
            ? StatReadoutState.Normal
            : StatReadoutState.Warning);
    }
}
