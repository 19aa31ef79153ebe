/*
 * Shows four ship timeline figures read from ShipVoyage: time until core corruption, ship time
 * until arrival, time until cryogenic failure, and the time spent in system after arrival before
 * cryo fails. BuildScreen adds the readouts once with a wide initial value, which UpdateScreen
 * overwrites along with their warning states. The last readout is hidden whenever it has nothing
 * positive to show.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CoreCorruptionScreen : ScreenController {
    private StatReadoutElement corruptionReadout;
    private StatReadoutElement arrivalReadout;
    private StatReadoutElement cryoFailureReadout;
    private StatReadoutElement timeInSystemReadout;

    protected override void BuildScreen(string screenName = "") {
        base.BuildScreen("core.corruption");

        var content = doc.rootVisualElement.Q<VisualElement>("content");

        corruptionReadout = new StatReadoutElement("Time until core corruption", "4,999,999,999");
        content.Add(corruptionReadout);

        arrivalReadout = new StatReadoutElement("Estimated ship time until arrival", "4,999,999,999");
        content.Add(arrivalReadout);

        cryoFailureReadout = new StatReadoutElement("Time until cryogenic failure", "4,999,999,999");
        cryoFailureReadout.SetState(StatReadoutState.Warning);
        content.Add(cryoFailureReadout);

        timeInSystemReadout = new StatReadoutElement("Time in system before cryogenic failure", "4,999,999,999");
        content.Add(timeInSystemReadout);
    }

    protected override void UpdateScreen() {
        base.UpdateScreen();

        double corruptionSeconds = ShipVoyage.TimeUntilCorruption();
        var arrival              = ShipVoyage.EstimateArrival();
        double cryoSeconds       = ShipVoyage.SecondsUntilCryoFailure;
        bool   cryoSafe          = ShipVoyage.CryoFailureNever;

        corruptionReadout.Value = Utils.formatSecondsAsTime(corruptionSeconds);
        arrivalReadout.Value    = Utils.formatSecondsAsTime(arrival.ShipTimeUntilArrival);
        // Arrival turns to warning when the ship would arrive after cryo failure. This comparison
        // uses SecondsUntilCryoFailure even when CryoFailureNever is set.
        arrivalReadout.SetState(arrival.ShipTimeUntilArrival > cryoSeconds
            ? StatReadoutState.Warning
            : StatReadoutState.Normal);

        cryoFailureReadout.Value = ShipVoyage.CryoFailureText;
        // The Warning state given in BuildScreen is only initial; this line recomputes it on every
        // update.
        cryoFailureReadout.SetState(cryoSafe ? StatReadoutState.Normal : StatReadoutState.Warning);

        // Example: cryo failure in 1000 s and arrival in 400 s shows 600 s. Arrival in 1200 s
        // gives −200 and hides the readout, and CryoFailureNever hides it regardless of the
        // numbers.
        double remaining   = cryoSeconds - arrival.ShipTimeUntilArrival;
        bool   hasRemaining = !cryoSafe && remaining > 0.0;
        timeInSystemReadout.style.display = hasRemaining ? DisplayStyle.Flex : DisplayStyle.None;
        if (hasRemaining) {
            timeInSystemReadout.Value = Utils.formatSecondsAsTime(remaining);
        }
    }
}
