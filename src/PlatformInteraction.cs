/*
 * Builds walkways one segment at a time. The first left click picks a start point: either an
 * existing platform that still has a free link, or a point just off the surface under the cursor.
 * Later clicks place the segment's end, which can be a platform, a surface point, or a point in
 * the air along the view direction. Each placement is queued through the input action manager,
 * whose return value becomes the next start, so segments chain together. Each frame, ModeUpdate
 * derives the start and end through calculateFinalPositions, checks length and grounding, and
 * feeds the same results to the prompts and the two holograms. The mode's only state is
 * startPosition, which is INVALID when no segment is in progress.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PlatformInteraction : InteractionMode
{
    private const float minInteractionRange = 3f;
    /// <summary>
    /// Starts at the maximum of 30. The scroll wheel moves it within 3..30, and it only takes
    /// effect once a segment has been started.
    /// </summary>
    private float _currentInteractionRange = maxInteractionRange;
    private const float interactionRangeStep = 1f;
    private PlatformPointNetworkIdentifier startPosition = PlatformPointNetworkIdentifier.INVALID;
    private PlatformHologram platformHologramStart;
    private PlatformHologram platformHologramEnd;
    private const float maxSegmentLength = 15;
    /// <summary>
    /// With no segment in progress, hover and surface checks reach 15 units, which is the segment
    /// limit. During a segment, the scroll-set range applies.
    /// </summary>
    private float currentInteractionRange => startPosition.isInvalid() ? maxSegmentLength : _currentInteractionRange;
    public Transform interactorTransform;
    private const float maxInteractionRange = 30f;

    public override void SetupMode(VisualElement root)
    {
        base.SetupMode(root);
        PlatformHologram prefab = Resources.Load<PlatformHologram>("PlatformHologram");
        // Both holograms are instantiated from this one prefab, so a missing resource stops the
        // mode here instead of failing later on a null.
        SUtil.ReleaseAssert(prefab != null, "");
        platformHologramStart = Instantiate(prefab);
        platformHologramEnd = Instantiate(prefab);
        // Every hologram part starts hidden and is only shown by updateHolograms once a position
        // exists.
        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);
    }
    public override ResearchId requiredResearch => ResearchId.PlatformConstruction;

    public override string GetUIID()
    {
        return "platform-mode";
    }

    public override string GetEnglishName()
    {
        return "Platform manipulation mode";
    }

    public override void DeactivateMode()
    {
        base.DeactivateMode();
        // Clearing the start means a segment that was half placed is dropped when the mode is
        // left.
        startPosition = PlatformPointNetworkIdentifier.INVALID;
        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);
    }

    // LMB starts a platform on a surface or extends one under the cursor, then places the segment's end (on a surface,
    // at a platform to connect, or in the air at the range the scroll wheel sets); RMB deletes the platform under the
    // cursor, or cancels the segment being placed.
    public override unsafe bool ModeUpdate()
    {
        World world = PiperMain.p.game.world;
        float scroll = InputFixed.mouseScrollDelta.y;
        if (scroll != 0f)
        {
            // Only the sign of the scroll counts, one unit per frame. For example, at 30 scrolling
            // up clamps 31 back to 30, and scrolling down gives 29.
            _currentInteractionRange = Mathf.Clamp(_currentInteractionRange + Mathf.Sign(scroll) * interactionRangeStep, minInteractionRange, maxInteractionRange);
        }
        PlatformBehaviour targetPlatformBehaviour = getPlatformUnderCursor();
        // A behaviour whose prop handle no longer resolves in the world is treated as if nothing
        // were hovered.
        Prop* targetPlatform = targetPlatformBehaviour != null ? world.tryGet(targetPlatformBehaviour.propHandle) : null;
        if (targetPlatform == null)
        {
            targetPlatformBehaviour = null;
        }
        // A platform cannot be connected to when both of its next and previous links are taken, or
        // when it is the platform the current segment starts from.
        bool targetPlatformIsInvalidConnectionTarget = targetPlatform != null
            && ((world.tryGet(targetPlatform->data.platform.next) != null && world.tryGet(targetPlatform->data.platform.previous) != null)
                || (startPosition.isPlatform && startPosition.u.platform.tryGet(world) == targetPlatform));
        Utils.PlacementInfo attachSurfaceAtCursor = Utils.GetAttachSurfaceAtCursor(currentInteractionRange);
        // Invalid targets are passed as null, so the end falls back to a surface point or an air
        // point.
        FinalPositions final = calculateFinalPositions(targetPlatformIsInvalidConnectionTarget ? null : targetPlatformBehaviour, attachSurfaceAtCursor);
        bool connecting = targetPlatform != null && !targetPlatformIsInvalidConnectionTarget;
        Vector3 segmentEnd = connecting ? (Vector3)targetPlatform->position : final.end;
        // Squared lengths are compared. With a limit of 15 the bound is 225, so a 16-unit segment
        // (256) is too long.
        bool segmentTooLong = !startPosition.isInvalid() && final.start != Utils.INVALID_VECTOR3
            && (segmentEnd - final.start).sqrMagnitude > maxSegmentLength * maxSegmentLength;
        // Two floating points in a row are refused, so a segment that starts in the air must end
        // grounded.
        bool tryingToPlaceSecondFloatingPlatform = !startPosition.isInvalid() && !startPosition.grounded && !final.endIdentifier.grounded;
        updateToolLabels(targetPlatform, targetPlatformIsInvalidConnectionTarget, attachSurfaceAtCursor, segmentTooLong, tryingToPlaceSecondFloatingPlatform);
        updateHolograms(targetPlatformIsInvalidConnectionTarget ? null : targetPlatformBehaviour, final.start, final.end, segmentTooLong || tryingToPlaceSecondFloatingPlatform);

        if (startPosition.isInvalid())
        {
            if (InputFixed.GetMouseButtonDown(0))
            {
                // A first click on a connectable platform starts from that platform. A first click
                // on free surface starts from the offset surface point. Any other first click is
                // consumed without effect.
                if (connecting)
                {
                    startPosition = new PlatformPointNetworkIdentifier(targetPlatform);
                }
                else if (targetPlatform == null && final.start != Utils.INVALID_VECTOR3)
                {
                    startPosition = new PlatformPointNetworkIdentifier(final.start, true);
                }
                return true;
            }
            // Deleting is only offered while no segment is in progress. During a segment, RMB
            // cancels instead.
            if (InputFixed.GetMouseButtonDown(1) && targetPlatform != null)
            {
                PiperMain.p.game.inputActionManager.add(new DeletePlatformData { platform = new PropNetworkIdentifier(targetPlatform) });
                return true;
            }
            return false;
        }
        // While a platform is hovered, the click only places if that platform is connectable and
        // the end still resolves to it. An end beyond 15 units is replaced by a surface or air
        // point in calculateFinalPositions, so that click is blocked.
        if (InputFixed.GetMouseButtonDown(0) && final.end != Utils.INVALID_VECTOR3 && !segmentTooLong && !tryingToPlaceSecondFloatingPlatform
            && (targetPlatform == null || (connecting && final.endIdentifier.isPlatform)))
        {
            startPosition = PiperMain.p.game.inputActionManager.addPlacePlatform(startPosition, final.endIdentifier);
            return true;
        }
        if (InputFixed.GetMouseButtonDown(1))
        {
            // Cancelling only forgets the start. Nothing that is already built is removed.
            startPosition = PlatformPointNetworkIdentifier.INVALID;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mirrors the checks in ModeUpdate, so a prompt shows only when the matching click would act.
    /// A segment that is too long is reported before the floating check.
    /// </summary>
    private unsafe void updateToolLabels(Prop* targetPlatform, bool targetPlatformIsInvalidConnectionTarget, Utils.PlacementInfo attachSurfaceAtCursor, bool segmentTooLong, bool tryingToPlaceSecondFloatingPlatform)
    {
        if (startPosition.isInvalid())
        {
            if (targetPlatform != null)
            {
                if (targetPlatformIsInvalidConnectionTarget)
                {
                    gameHud.ChangeLeftClickPrompt("");
                }
                else
                {
                    gameHud.ChangeLeftClickPrompt("LMB: extend platform");
                }
                gameHud.ChangeRightClickPrompt("RMB: delete platform");
            }
            else
            {
                if (attachSurfaceAtCursor.valid)
                {
                    gameHud.ChangeLeftClickPrompt("LMB: start platform");
                }
                else
                {
                    gameHud.ChangeLeftClickPrompt("");
                }
                gameHud.ChangeRightClickPrompt("");
            }
        }
        else
        {
            if (segmentTooLong)
            {
                gameHud.ChangeLeftClickPrompt("Segment too long");
            }
            else if (tryingToPlaceSecondFloatingPlatform)
            {
                gameHud.ChangeLeftClickPrompt("Next segment must be grounded");
            }
            else if (targetPlatform != null)
            {
                if (targetPlatformIsInvalidConnectionTarget)
                {
                    gameHud.ChangeLeftClickPrompt("");
                }
                else
                {
                    gameHud.ChangeLeftClickPrompt("LMB: connect platform");
                }
            }
            else
            {
                if (attachSurfaceAtCursor.valid)
                {
                    gameHud.ChangeLeftClickPrompt("LMB: place platform");
                }
                else
                {
                    gameHud.ChangeLeftClickPrompt("");
                }
            }
            gameHud.ChangeRightClickPrompt("RMB: cancel platform");
        }
    }

    private void updateHolograms(PlatformBehaviour targetPlatformBehaviour, Vector3 finalStart, Vector3 finalEnd, bool placementError)
    {
        // An invalid position leaves the hologram where it was. Its visibility is handled by the
        // SetActive calls below.
        if (finalStart != Utils.INVALID_VECTOR3)
        {
            platformHologramStart.transform.position = finalStart;
        }
        if (finalEnd != Utils.INVALID_VECTOR3)
        {
            Vector3 endPos = finalEnd;
            platformHologramEnd.transform.position = endPos;
            // The strip is anchored at the end, turned to face the start, and stretched along its
            // local z axis by the segment length.
            platformHologramEnd.strip.transform.position = endPos;
            // An end position only exists while a start position does, so the start is valid here.
            platformHologramEnd.strip.transform.LookAt(finalStart);
            platformHologramEnd.strip.transform.localScale = new Vector3(1, 1, Vector3.Distance(finalStart, finalEnd));
        }

        // No landing is drawn at the start when the start is an existing platform, and none at the
        // end when the end connects to a platform.
        platformHologramStart.landing.SetActive(finalStart != Utils.INVALID_VECTOR3 && !startPosition.isPlatform);
        platformHologramEnd.landing.SetActive(finalEnd != Utils.INVALID_VECTOR3 && targetPlatformBehaviour == null);
        platformHologramEnd.strip.SetActive(finalEnd != Utils.INVALID_VECTOR3);

        // Both holograms share one error flag, so any blocking condition colours the whole
        // segment.
        platformHologramStart.setError(placementError);
        platformHologramEnd.setError(placementError);
    }

    private struct FinalPositions
    {
        public Vector3 start;
        public Vector3 end;
        public PlatformPointNetworkIdentifier endIdentifier;
    }
    private unsafe FinalPositions calculateFinalPositions(PlatformBehaviour targetPlatformBehaviour, Utils.PlacementInfo attachSurfaceAtCursor)
    {
        World world = PiperMain.p.game.world;
        // Every field starts INVALID and stays so unless one of the cases below fills it.
        FinalPositions final = new FinalPositions { start = Utils.INVALID_VECTOR3, end = Utils.INVALID_VECTOR3, endIdentifier = PlatformPointNetworkIdentifier.INVALID };

        if (startPosition.isInvalid())
        {
            // Before any segment, a start preview appears only on a surface with no connectable
            // platform under the cursor.
            if (attachSurfaceAtCursor.valid && targetPlatformBehaviour == null)
            {
                final.start = calculateOffsetPosition(attachSurfaceAtCursor);
            }
        }
        else
        {
            if (startPosition.isPlatform)
            {
                // If the starting platform has been removed, start stays INVALID, and the end then
                // stays INVALID as well.
                final.start = startPosition.u.platform.tryGet(world) != null ? startPosition.u.platform.tryGet(world)->position : Utils.INVALID_VECTOR3;
            }
            else
            {
                final.start = (Vector3)startPosition.u.position;
            }
            if (final.start != Utils.INVALID_VECTOR3)
            {
                if (targetPlatformBehaviour != null && targetPlatformBehaviour.propHandle.p != null)
                {
                    final.endIdentifier = new PlatformPointNetworkIdentifier(targetPlatformBehaviour.propHandle.p);
                    Vector3 endPosition = (Vector3)final.endIdentifier.getPosition(world);
                    // A hovered platform more than 15 units from the start is dropped as an end
                    // candidate.
                    if (endPosition == Utils.INVALID_VECTOR3 || (endPosition - final.start).sqrMagnitude > maxSegmentLength * maxSegmentLength)
                    {
                        final.endIdentifier = PlatformPointNetworkIdentifier.INVALID;
                    }
                }
                // When no platform end survived, the surface under the cursor is tried next as a
                // grounded point.
                if (final.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3 && attachSurfaceAtCursor.valid)
                {
                    final.endIdentifier = new PlatformPointNetworkIdentifier(calculateOffsetPosition(attachSurfaceAtCursor), true);
                }
            }
        }

        if (final.start != Utils.INVALID_VECTOR3 && !startPosition.isInvalid() && final.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3)
        {
            // As a last resort, the end floats in the air at the current range along the
            // interactor's forward direction and is marked not grounded.
            final.endIdentifier = new PlatformPointNetworkIdentifier(interactorTransform.position + (interactorTransform.forward * currentInteractionRange), false);
        }
        final.end = (Vector3)final.endIdentifier.getPosition(world);

        return final;
    }

    /// <summary>
    /// Lifts the point off the surface by a distance that shrinks as the surface gets flatter. A
    /// floor with normal y of 1 gives 0.1, a wall with normal y of 0 gives 1, and a 45° slope
    /// (about 0.707) gives about 0.36.
    /// </summary>
    private static Vector3 calculateOffsetPosition(Utils.PlacementInfo attachSurface)
    {
        float offsetDistance = 0f;
        float f = Mathf.Abs(attachSurface.normal.y);
        offsetDistance = Mathf.Lerp(1f, 0.1f, f);
        return attachSurface.position + attachSurface.normal * offsetDistance;
    }

    private unsafe PlatformBehaviour getPlatformUnderCursor()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;
        // Only the player's first raycast hit is checked, so anything nearer than a platform hides
        // it.
        if (playerObject.raycastHitsCount == 0) return null;
        RaycastHit hitInfo = playerObject.raycastHits[0];
        if (hitInfo.distance > currentInteractionRange) return null;
        return Utils.getPropBehaviour<PlatformBehaviour>(hitInfo.transform);
    }
}
