/*
 * Owns the ordered list of interaction modes and switches between them, with index 0 as the
 * fallback mode. doUpdate activates mode 0 on first use, falls back to mode 0 if the current mode
 * is locked, handles hotkeys, then resets the crosshair and runs the current mode's ModeUpdate.
 * Mode switches here go through SkipToMode, which deactivates the old mode before activating the
 * new one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class InteractionModeSelector : MonoBehaviour {
    public List<InteractionMode> allModes;
    /// <summary>
    /// Stays -1 until the first activation; CurrentMode returns null in that state.
    /// </summary>
    private int currentModeIndex = -1;
    private VisualElement hudRoot;
    public InteractionMode CurrentMode {
        get {
            if (currentModeIndex == -1) {
                return null;
            } else {
                return allModes[currentModeIndex];
            }
        }
    }
    public bool interactionActive = true;

    public bool DEBUG_UNLOCK;

    public void setupUi() {

        Debug.Log("Setup UI");
        hudRoot = FindFirstObjectByType<GameHud>().Root;
        foreach (InteractionMode mode in allModes) {
            mode.SetupMode(hudRoot);
        }
    }

    public void doUpdate() {
        World world = PiperMain.p.game.world;

        // The first call only activates mode 0, even when interaction is inactive; that mode's
        // ModeUpdate waits for the next call.
        if (currentModeIndex == -1) {
            SkipToMode(0);
            return;
        }

        if (!interactionActive)
            return;

        if (!DEBUG_UNLOCK && !allModes[currentModeIndex].IsUnlocked()) {
            SkipToMode(0);
            return;
        }

        // Hotkeys are handled in this order and each switches at once, so if several are pressed
        // in one tick the last accepted switch wins.
        ToggleModeOnKey<PipeVisionInteractionMode>(KeyCode.V);

        // T → start portable workshop placement (once unlocked)
        if (InputFixed.GetKeyDown(KeyCode.T)) {
            StartPortableWorkshopPlacement();
        }

        ToggleModeOnKey<DisintegratorTool>(KeyCode.X);
        ToggleModeOnKey<LightPlacerInteraction>(KeyCode.L);
        ToggleModeOnKey<PlatformInteraction>(KeyCode.P);
        
        // Reset before ModeUpdate on each call, so a style set by a mode lasts only until the next
        // call.
        PiperMain.p.game.hud.SetCrosshairStyle(CrosshairStyle.Default);
        
        if (allModes[currentModeIndex] != null) {
            allModes[currentModeIndex].ModeUpdate();
        }
    }

    // The key toggles into the mode (SkipToMode refuses it while its research is locked) and back to the super tool.
    private void ToggleModeOnKey<T>(KeyCode key) where T : InteractionMode {
        if (!InputFixed.GetKeyDown(key)) {
            return;
        }
        int i = allModes.FindIndex(m => m is T);
        if (i != -1) {
            // Pressing the key of the current mode returns to mode 0; FindIndex picks the first
            // mode of that type.
            SkipToMode(currentModeIndex == i ? 0 : i);
        }
    }

    // Switch into the two-point placer pre-locked to the portable workshop.
    private void StartPortableWorkshopPlacement() {
        bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(ResearchId.PortableWorkshop);
        if (!unlocked) {
            return;
        }

        int tpIdx = allModes.FindIndex(m => m is TwoPointPlacerInteraction);
        if (tpIdx == -1) {
            return;
        }

        TwoPointPlacerInteraction placer = (TwoPointPlacerInteraction)allModes[tpIdx];
        if (currentModeIndex == tpIdx
            && placer.currentlyPlacing == PropPrototypeId.PortableWorkshop) {
            return; // already in portable workshop mode
        }

        // Set before SkipToMode so they are in place when the placer's ActivateMode runs.
        placer.currentlyPlacing = PropPrototypeId.PortableWorkshop;
        placer.cameFromSuperTool = true;
        SkipToMode(tpIdx);
    }

    public void SkipToMode(int mode) {
        int newModeIndex = mode % allModes.Count;
        InteractionMode m = allModes[mode];
        // The first activation skips the unlock check.
        if (currentModeIndex != -1 && !m.IsUnlocked()) {
            return;
        }

        // Choosing the current mode deactivates and reactivates it.
        if (currentModeIndex != -1) {
            allModes[currentModeIndex].DeactivateMode();
        }

        m.ActivateMode();
        currentModeIndex = newModeIndex;
    }

    public void SkipToMode(InteractionMode mode) {
        for (int i = 0; i < allModes.Count; i++) {
            if (allModes[i] == mode) {
                SkipToMode(i);
                return;
            }
        }
    }

    public void ResetMode() {
        if (currentModeIndex == -1) {
            return;
        }
        InteractionMode mode = allModes[currentModeIndex];
        mode.DeactivateMode();
        mode.ActivateMode();
    }
}
