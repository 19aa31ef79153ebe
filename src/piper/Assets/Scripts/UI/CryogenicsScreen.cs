/*
 * Shows how many humans are active and how many remain in cryostorage. Both counts come from the
 * game's active player count and the world's humans remaining.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>Cargo status — humans in cryostorage and humans active.</summary>
public class CryogenicsScreen : ScreenController {
    private StatReadoutElement humansStoredReadout;
    private StatReadoutElement humansActiveReadout;

    protected override void BuildScreen(string screenName = "") {
        base.BuildScreen("cargo.status");

        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("right-justify");

        humansStoredReadout = new StatReadoutElement("Humans in storage", "4,999,999,999");
        content.Add(humansStoredReadout);
        VisualElement spacer = new VisualElement();
        spacer.AddToClassList("spacer");
        content.Add(spacer);
        humansActiveReadout = new StatReadoutElement("Humans active", "1");
        content.Add(humansActiveReadout);
    }

    protected override void UpdateScreen() {
        base.UpdateScreen();

        int activeHumans = PiperMain.p.game.ActivePlayerCount();
        ulong totalHumans = PropLogic.humansRemaining(PiperMain.p.game.world);
        // Subtracting in ulong would wrap if active exceeded the total, so the stored count floors
        // at 0; for example, a total of 5 with 7 active shows 0.
        ulong humansStored = totalHumans > (ulong)activeHumans ? totalHumans - (ulong)activeHumans : 0;

        // N0 formats with group separators and no decimals, following the current culture.
        humansActiveReadout.Value = activeHumans.ToString("N0");
        humansStoredReadout.Value = humansStored.ToString("N0");
    }
}
