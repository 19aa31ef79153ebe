using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The in-world screens and the upgrade sockets' tooltips where the prefabs and level chunks put them, showing the
// world's state as it changes: a prop's screens its slots, a workshop socket's card its slot, the core's screen the
// sectors' levels, and, from the start, the level's screens, the substrate maker's after a claim and the welcome
// screen's tab turned by a click on it. In the "PiperMain" collection: the tests set the global PiperMain.p.game.
[Collection("PiperMain")]
public unsafe class ScreenTests {
    readonly World world = new World();
    readonly InputActionManager actions = new InputActionManager();
    readonly SingleplayerNetworkManager network = new SingleplayerNetworkManager();

    public ScreenTests() {
        // This sets the global PiperMain.p.game that the screens read.
        TestGame.singleplayer(world, actions, network);
        PiperMain.p.settings.playerId = new NetUid(System.Guid.Parse("0e0f4a9c-51a4-4d0a-9a59-5d6c7e1b2a20"));
    }

    /// <summary>
    /// One network update applies the queued actions to the world.
    /// </summary>
    void tick() => network.update(world, actions);

    void upgrade(PropBehaviour view, int index) {
        actions.add(new SetPropUpgradeSlotData { prop = new PropNetworkIdentifier(view), index = index, upgraded = true });
        tick();
    }

    /// <summary>
    /// Update is non-public and no frames run here, so it is called by reflection; renaming it
    /// breaks every test that uses this.
    /// </summary>
    static void update(ScreenController screen) =>
        typeof(ScreenController).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);

    // the text of the shown elements under e, as the start's `screen` prints it
    static string shown(VisualElement e) {
        // Hidden subtrees add nothing. Texts are gathered depth-first, each followed by a newline.
        if (e.style.display == DisplayStyle.None) return "";
        string text = e is TextElement t ? t.text + "\n" : "";
        for (int i = 0; i < e.childCount; i++) text += shown(e[i]);
        return text;
    }

    [Fact]
    public void aReclaimersScreensFollowItsSlotsOnceItsInputsArePiped() {
        // One Echo in the inventory pays for placing the Reclaimer.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Echo, 1);
        actions.add(new PlacePropData { propPrototypeId = PropPrototypeId.ImplantReclaimer, position = new Vector3(6, 0, 0) });
        tick();
        var view = Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/ImplantReclaimer")).GetComponent<PropBehaviour>();
        // The prop is looked up by the same prototype and position the place action used.
        view.propHandle = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.ImplantReclaimer, position = new Vector3(6, 0, 0) }.tryGet(world)->getHandleToSelf();
        Node* node = world.get(view.propHandle.p->getNode(0));
        var ctx = new AllocatorContext();
        // Each input gets its own source carrying that input's static fluid, so every input is
        // piped before the screens are read.
        for (int i = 0; i < node->connectionPointCount; i++) { // a pipe into each input from a prop-less source
            var source = new List<ConnectionPointPrototype> { new ConnectionPointPrototype { connectionType = ConnectionPointType.Output, staticItemType = world.get(node->getConnectionPoint(i))->staticItemType } };
            NodeLogic.connect(world, world.get(NodeLogic.addNode(world, source, ctx))->getConnectionPoint(0), node->getConnectionPoint(i));
        }
        // The visualisation is reset before its screens are looked up.
        view.resetVisualisation(false);
        // The slot screen is matched by exact type, so subclasses of UpgradeSlotScreen are
        // skipped; the status screen is matched by is.
        ScreenController slot = view.screens.Find(s => s.GetType() == typeof(UpgradeSlotScreen)), status = view.screens.Find(s => s is ReclaimerStatus);
        update(slot); update(status);
        Assert.Contains("No implant installed", shown(slot.GetComponent<UIDocument>().rootVisualElement));
        Assert.Contains("Load chamber", shown(status.GetComponent<UIDocument>().rootVisualElement));

        upgrade(view, 0);
        update(slot); update(status);
        Assert.Contains("Implant installed", shown(slot.GetComponent<UIDocument>().rootVisualElement));
        Assert.Contains("Begin reclamation", shown(status.GetComponent<UIDocument>().rootVisualElement));
        Object.DestroyImmediate(view.gameObject);
    }

    [Fact]
    public void aWorkshopSocketsTooltipShowsItsSlotAndWhetherItIsInstalled() {
        var view = Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/Workshop")).GetComponent<WorkshopBehaviour>();
        // The built-here prototype is set before conversion; the card is expected to name it.
        view._editorOnly_builtHere = PropPrototypeId.Fabricator;
        view.propHandle = SystemSync.convertPreplacedProp(world, view, new AllocatorContext())->getHandleToSelf();
        TooltipProvider socket = view.transform.Find("UpgradeAdd0").GetComponent<TooltipProvider>();
        var card = (UpgradeTooltip)socket.createTooltips(TooltipRequestTags.Normal)[0];
        Assert.Contains("Add Recipe", shown(card));
        Assert.Contains("Fabricator", shown(card)); // built here
        // Q returns the card itself when it carries the class.
        Assert.Same(card, card.Q(className: "upgrade-locked"));

        upgrade(view, 0);
        // The tooltip is rebuilt before its class is checked again.
        socket.updateTooltips(TooltipRequestTags.Normal);
        Assert.Same(card, card.Q(className: "upgrade-unlocked"));
        Object.DestroyImmediate(view.gameObject);
    }

    [Fact]
    public void theCoresScreenFillsASectorsColumnToItsLevel() {
        var chunkScreen = Resources.Load<GameObject>("LevelChunks/Core").transform.Find("Screens/SectorAccessLevelsScreen").gameObject;
        var screen = Object.Instantiate(chunkScreen).GetComponent<SectorAccessLevelsScreen>();
        // Level 2 should fill exactly two of the column's segments.
        world.setSectorAccessLevel(SectorId.Maintenance, 2);
        update(screen);
        var column = screen.GetComponent<UIDocument>().rootVisualElement.Query<VisualElement>(className: "sector-levels-column").First();
        // Only fully filled segments, at height 100, count.
        var filled = column.Query<VisualElement>(className: "sector-level-segment-fill").Where(f => f.style.height.value.value == 100f).ToList();
        Assert.Equal(2, filled.Count);
        Object.DestroyImmediate(screen.gameObject);
    }

    // A new game's screens show the ship's clocks running down; the player then claims the waiting substrate, and the
    // substrate maker's screen turns to the next one's build while its socket's tooltip names what its slot takes.
    [Fact]
    public void theLevelsScreensShowTheShipAndTheSubstrateMakersTheNextBuildAfterAClaim() {
        var (code, output, _) = StartTests.start("",
            "wait 5", "click newGame", "wait 10", "key Space", "wait 5", "screen",
            "hold A 100", "wait 101", "hold W 45", "wait 46", "look -45 0", "wait 1", "look 0 -17.95", "wait 5", // at the maker's socket
            "holdmouse 0 10", "wait 40", "screen", "quit");
        Assert.True(code == 0, output);
        // screens[0] is the output before the first dump; screens[1] and screens[2] are the two
        // dumps.
        string[] screens = output.Split("--- screen, frame ");
        foreach (string footer in new[] { "personnel.file", "cryo.status", "cryo.lifecycle", "cargo.status", "core.corruption", "sector.levels", "substrate.status" })
            Assert.Contains(footer, screens[1]);
        Assert.Contains("Ozzy Mandiaz", screens[1]);
        Assert.Contains("SUBSTRATE READY FOR COLLECTION", screens[1]);
        // This takes the line after the heading; two different values show the clock running.
        string corruption(string s) => s.Split("Time until core corruption\n")[1].Split('\n')[0];
        Assert.NotEqual(corruption(screens[1]), corruption(screens[2]));
        Assert.DoesNotContain("SUBSTRATE READY FOR COLLECTION", screens[2]);
        Assert.Contains("Minimum Effort", screens[2]);
        Assert.Contains("Overclocker workshop", screens[2]);
        Assert.Contains("0/20", screens[2]);
    }

    // The player walks up to the welcome screen and clicks it: its InteractableSCPassthrough takes the click to the next tab.
    [Fact]
    public void aClickOnTheWelcomeScreenTurnsItsTab() {
        var (code, output, _) = StartTests.start("",
            "wait 5", "click newGame", "wait 10", "key Space", "wait 5",
            "hold A 27", "wait 28", "hold W 20", "wait 31", "screen", "mouse 0", "wait 10", "screen", "quit");
        Assert.True(code == 0, output);
        string[] screens = output.Split("--- screen, frame ");
        Assert.Contains("Change View", screens[1]);
        // The tab counter moves from 1 / 5 to 2 / 5 after the click.
        Assert.Contains("MISSION\n1 / 5", screens[1]);
        Assert.Contains("SERVICE RECORD\n2 / 5", screens[2]);
    }
}
