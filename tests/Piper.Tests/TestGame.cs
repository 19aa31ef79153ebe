using UnityEngine;

// The global game that the game's own code reaches through PiperMain.p, as the tests stand it up: made once, then
// pointed by each test at its own world (and, for a single-player game, at the input actions and the network manager
// that applies them).
static class TestGame {
    // PiperMain.p and its game, made on first use.
    internal static PiperGame game() {
        // Made only once per process. Later calls return the same game, so each test in the
        // collection has to point it at its own world.
        if (PiperMain.p == null) {
            PiperMain.p = new GameObject("piper").AddComponent<PiperMain>();
            PiperMain.p.game = PiperMain.p.gameObject.AddComponent<PiperGame>();
        }
        return PiperMain.p.game;
    }

    // A single-player game on this world: the prototypes set up, settings, and the actions applied by the network manager.
    internal static void singleplayer(World world, InputActionManager actions, SingleplayerNetworkManager network) {
        SystemInit.init();
        PiperGame piperGame = game();
        // ??= keeps the settings an earlier test made rather than replacing them.
        PiperMain.p.settings ??= new Settings();
        piperGame.world = world;
        piperGame.inputActionManager = actions;
        piperGame.networkManager = network;
    }
}
