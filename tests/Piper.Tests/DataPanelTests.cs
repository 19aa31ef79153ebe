using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// A data panel's research rack as the player meets it: a research trigger lights for its state and offers the card of
// its technology. In the "PiperMain" collection: the test sets the global PiperMain.p.game.
[Collection("PiperMain")]
public class DataPanelTests {
    [Fact]
    public void aResearchTriggerLightsAndShowsItsTechnologyThoughItUnlocksPropsNotBuiltHere() {
        SystemInit.init();
        TestGame.game().world = new World(); // nothing researched, an empty inventory
        GameObject panel = Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/DataPanel"));
        var trigger = panel.GetComponentInChildren<ResearchNodePlacementTrigger>(true);
        trigger.researchId = ResearchId.MachineModification; // Constants names props it unlocks that PropPrototypes doesn't build

        // Update is non-public, so reflection runs it once, as a frame would.
        typeof(ResearchNodePlacementTrigger).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(trigger, null);
        Assert.Equal(3, trigger.lastState); // can't afford a research node
        List<VisualElement> tooltips = trigger.createTooltips(TooltipRequestTags.Normal);
        Assert.Contains(tooltips, t => t is TechInfoTooltip);
        // DestroyImmediate, since no frame runs here to carry out a deferred Destroy.
        Object.DestroyImmediate(panel);
    }
}
