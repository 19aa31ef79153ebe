/*
 * Each frame, polls other interaction modes and lets one that finds its object under the cursor
 * run its own update. If that update returns true, the mode is marked as entered from here and
 * made active through the selector. lastHighlightMode remembers the mode under the cursor, so it
 * can be refreshed when focus moves, and receives the tooltip calls.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

public class SuperTool : InteractionMode
    {
        public InteractionMode[] controlledModes;

        public InteractionMode lastHighlightMode = null;
        
        public override ResearchId requiredResearch => ResearchId.Base;

        public override string GetUIID()
        {
            return "super-mode";
        }

        public override string GetEnglishName()
        {
            return "Super interaction mode";
        }

        public override bool ModeUpdate() {
            bool isMouseOverValidModeEntryPoint = false;
            // Modes are tried in array order; a later mode still runs when an earlier one matched
            // but did not ask to switch.
            foreach(InteractionMode mode in controlledModes) {

                bool modeUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(mode.requiredResearch);

                if(modeUnlocked && mode.ObjectOfInterestUnderCursor()) {
                    isMouseOverValidModeEntryPoint = true;
                    // When focus moves to a different mode, the previous one is told to
                    // UpdateHighlight first.
                    if(lastHighlightMode != null && lastHighlightMode != mode) {
                        lastHighlightMode.UpdateHighlight();
                    }
                    
                    lastHighlightMode = mode;

                    if(mode.ModeUpdate()) {

                        mode.cameFromSuperTool = true;

                        FindObjectOfType<InteractionModeSelector>().SkipToMode(mode);

                        return true;
                    }
                }
            }

            // When nothing matched, the last mode is refreshed and forgotten, and all three HUD
            // prompts are cleared.
            if(!isMouseOverValidModeEntryPoint) {
                if(lastHighlightMode != null) {
                    lastHighlightMode.UpdateHighlight();
                    lastHighlightMode = null;
                }
                gameHud.ChangeLeftClickPrompt("");
                gameHud.ChangeRightClickPrompt("");
                gameHud.ChangeScrollWheelPrompt("");
            }

            return false;
        }

        public override bool TryOverrideTooltips(out List<VisualElement> tooltips)
        {
            if(lastHighlightMode != null)
            {
                return lastHighlightMode.TryOverrideTooltips(out tooltips);
            } else
            {
                tooltips = null;
                return false;
            }
        }

        public override TooltipRequestTags RequestedTooltipTags
        {
            get
            {
                // Falls back to Normal tags when no mode is remembered.
                return lastHighlightMode?.RequestedTooltipTags ?? TooltipRequestTags.Normal;
            }
        }
    }
