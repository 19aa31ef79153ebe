using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

// The scenes the game loads, as the Unity editor made them: each builder creates the scene's objects and the game's
// components with the fields the scene sets, no more. Prefab and art references are resource paths: prefabs read
// from src/Resources, art as blank placeholders.
public static class Scenes
{
    // The first scene, and the one every new game, load and join reloads: the player and the UI; PiperMainMaker
    // makes PiperMain, which builds the level (the main menu's room or the world's chunks).
    public static void LoadingScene() => PlayerAndUi();

    // The scene the game was played in from the editor: the same player and UI.
    public static void PlayScene() => PlayerAndUi();

    // The debug menu's animation test: a new game with no level chunks, in the same player and UI, on a floor, facing
    // the animated object that AnimationTestController steps through its states (E forward, Q back).
    public static void AnimationTestScene()
    {
        PlayerAndUi();
        var floor = new GameObject("Floor") { layer = 6 };
        floor.transform.position = new Vector3(0, -0.5f, 0);
        floor.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
        var animated = new GameObject("AnimatedObject");
        animated.transform.position = new Vector3(0, 0, 3);
        animated.AddComponent<Animator>();
        animated.AddComponent<AnimationTestController>();
    }

    // After the end sequence: the post-game screen alone.
    public static void PostGame()
    {
        new GameObject("PiperMainMaker").AddComponent<PiperMainMaker>();
        var screen = new GameObject("PostGame");
        screen.AddComponent<ScreenUIHolder>().panelSettings = Resources.Load<PanelSettings>("PanelSettings");
        screen.AddComponent<PostGameScreen>();
        screen.AddComponent<PostGameController>();
    }

    public static void PlayerAndUi()
    {
        new GameObject("PiperMainMaker").AddComponent<PiperMainMaker>();

        var ui = new GameObject("UI");
        ui.AddComponent<ScreenUIHolder>().panelSettings = Resources.Load<PanelSettings>("PanelSettings");
        ui.AddComponent<GameHud>();
        ui.AddComponent<DebugMenu>();
        ui.AddComponent<MainMenu>();
        ui.AddComponent<EscapeMenu>();

        var effects = new GameObject("ScreenEffects");
        var controller = effects.AddComponent<ScreenEffectsController>();
        Set(controller, "coldVignetteMaterial", Material("ColdVignette"));
        Set(controller, "radiationMaterial", Material("Radiation"));
        Set(controller, "wakeupTunnelMaterial", Material("WakeupTunnel"));
        Set(controller, "eyeCloseMaterial", Material("EyeClose"));
        effects.AddComponent<TeleportEffectsDirector>();
        effects.AddComponent<FridgeZoneColdEffectDriver>();

        Player();
    }

    // The local player: feet at its transform, the camera at its eyes, and every interaction mode beside the selector.
    static void Player()
    {
        var player = new GameObject("Player");
        player.AddComponent<CharacterController>();
        var fpc = player.AddComponent<FirstPersonController>();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.transform.SetParent(player.transform, false);
        fpc.characterCamera = camera;
        camera.gameObject.AddComponent<PipeVision>().enabled = false; // pipe vision turns it on

        var pipeHologram = Resources.Load<GameObject>("PipeHologram");

        var super = player.AddComponent<SuperTool>();
        var finger = player.AddComponent<FingerInteraction>();
        var move = player.AddComponent<MoveObjectInteraction>();
        move.movedPropPrefab = Resources.Load<GameObject>("MovedPropHologram");
        move.stackingPropPrefab = Resources.Load<GameObject>("StackingPropHologram");
        DistanceLines(move.distanceVisuals);
        var pipe = player.AddComponent<PipeInteraction>();
        pipe.mainCamera = camera;
        pipe.pipeHologramPrefab = pipeHologram;
        pipe.goodPlacement = Material("HologramGood");
        pipe.badPlacement = Material("HologramError");
        pipe.placementMarker = new GameObject("PipePlacementMarker").transform;
        super.controlledModes = new InteractionMode[] { finger, move, pipe };

        var placer = player.AddComponent<ObjectPlacerInteraction>();
        placer.hologramInstance = Hologram<HologramProp>("PlacerHologram");
        var distancePlacer = player.AddComponent<DistanceBasedOPI>();
        distancePlacer.hologramInstance = Hologram<HologramProp>("DistancePlacerHologram");
        DistanceLines(distancePlacer.distanceVisuals);
        var twoPointPlacer = player.AddComponent<TwoPointPlacerInteraction>();
        twoPointPlacer.hologramInstance = Hologram<TwoPointPropHologram>("TwoPointPlacerHologram");
        var researchNodePlacer = player.AddComponent<ResearchNodePlacerInteraction>();
        researchNodePlacer.hologramInstance = Hologram<HologramProp>("ResearchNodeHologram");
        var remove = player.AddComponent<RemovePropInteraction>();
        remove.hologramInstance = Hologram<HologramProp>("RemoveHologram");
        var rackConnect = player.AddComponent<RackConnectInteraction>();
        rackConnect.pipeHologramPrefab = pipeHologram;
        rackConnect.goodPlacement = Material("HologramGood");
        rackConnect.badPlacement = Material("HologramError");
        var platform = player.AddComponent<PlatformInteraction>();
        platform.interactorTransform = camera.transform;
        var collectorLink = player.AddComponent<CollectorLinkInteraction>();
        collectorLink.targetRingMesh = Resources.Load<Mesh>("Meshes/TargetRing");

        // mode 0, the super tool, first; then every other mode
        player.AddComponent<InteractionModeSelector>().allModes = new List<InteractionMode> {
            super, finger, move, pipe, placer, distancePlacer, twoPointPlacer, researchNodePlacer, remove, rackConnect,
            platform, collectorLink, player.AddComponent<SnapPlacerInteraction>(), player.AddComponent<PipePaintTool>(),
            player.AddComponent<LightPlacerInteraction>(), player.AddComponent<DisintegratorTool>(),
            player.AddComponent<PipeVisionInteractionMode>() };
    }

    // A placer's hologram: an object in the scene that the placer moves, shows and hides, and spawns the prop's look in.
    static GameObject Hologram<T>(string name) where T : HologramProp
    {
        var hologram = new GameObject(name).AddComponent<T>();
        hologram.correctMaterial = Material("HologramGood");
        hologram.wrongMaterial = Material("HologramError");
        hologram.arrowMaterial = Material("HologramArrow");
        return hologram.gameObject;
    }

    static void DistanceLines(PropPlacementDistanceVisuals visuals)
    {
        visuals.avoidLineMaterial = Material("AvoidLine");
        visuals.avoidLineMaterialInRange = Material("AvoidLineInRange");
        visuals.anchorLineMaterial = Material("AnchorLine");
        visuals.anchorLineMaterialInRange = Material("AnchorLineInRange");
    }

    static Material Material(string name) => Resources.Load<Material>("Materials/" + name);

    // A private serialized field, as the scene file sets it.
    static void Set(Object target, string field, object value)
        => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
