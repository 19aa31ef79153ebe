using UnityEngine;
using UnityEngine.UIElements;

public class PlatformInteraction : InteractionMode
{
    private const float minInteractionRange = 3f;
    private float _currentInteractionRange = maxInteractionRange;
    private const float interactionRangeStep = 1f;
    private PlatformPointNetworkIdentifier startPosition = PlatformPointNetworkIdentifier.INVALID;
    private PlatformHologram platformHologramStart;
    private PlatformHologram platformHologramEnd;
    private const float maxSegmentLength = 15;
    private float currentInteractionRange => startPosition.isInvalid() ? maxSegmentLength : _currentInteractionRange;
    public Transform interactorTransform;
    private const float maxInteractionRange = 30f;

    public override void SetupMode(VisualElement root)
    {
        base.SetupMode(root);
        PlatformHologram prefab = Resources.Load<PlatformHologram>("PlatformHologram");
        SUtil.ReleaseAssert(prefab != null, "");
        platformHologramStart = Instantiate(prefab);
        platformHologramEnd = Instantiate(prefab);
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
        startPosition = PlatformPointNetworkIdentifier.INVALID;
        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);
    }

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
        if (finalStart != Utils.INVALID_VECTOR3)
        {
            platformHologramStart.transform.position = finalStart;
        }
        if (finalEnd != Utils.INVALID_VECTOR3)
        {
            Vector3 endPos = finalEnd;
            platformHologramEnd.transform.position = endPos;
            platformHologramEnd.strip.transform.position = endPos;
            platformHologramEnd.strip.transform.LookAt(finalStart);
            platformHologramEnd.strip.transform.localScale = new Vector3(1, 1, Vector3.Distance(finalStart, finalEnd));
        }

        platformHologramStart.landing.SetActive(finalStart != Utils.INVALID_VECTOR3 && !startPosition.isPlatform);
        platformHologramEnd.landing.SetActive(finalEnd != Utils.INVALID_VECTOR3 && targetPlatformBehaviour == null);
        platformHologramEnd.strip.SetActive(finalEnd != Utils.INVALID_VECTOR3);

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
        FinalPositions final = new FinalPositions { start = Utils.INVALID_VECTOR3, end = Utils.INVALID_VECTOR3, endIdentifier = PlatformPointNetworkIdentifier.INVALID };

        if (startPosition.isInvalid())
        {
            if (attachSurfaceAtCursor.valid && targetPlatformBehaviour == null)
            {
                final.start = calculateOffsetPosition(attachSurfaceAtCursor);
            }
        }
        else
        {
            if (startPosition.isPlatform)
            {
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
                    if (endPosition == Utils.INVALID_VECTOR3 || (endPosition - final.start).sqrMagnitude > maxSegmentLength * maxSegmentLength)
                    {
                        final.endIdentifier = PlatformPointNetworkIdentifier.INVALID;
                    }
                }
                if (final.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3 && attachSurfaceAtCursor.valid)
                {
                    final.endIdentifier = new PlatformPointNetworkIdentifier(calculateOffsetPosition(attachSurfaceAtCursor), true);
                }
            }
        }

        if (final.start != Utils.INVALID_VECTOR3 && !startPosition.isInvalid() && final.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3)
        {
            final.endIdentifier = new PlatformPointNetworkIdentifier(interactorTransform.position + (interactorTransform.forward * currentInteractionRange), false);
        }
        final.end = (Vector3)final.endIdentifier.getPosition(world);

        return final;
    }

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
        if (playerObject.raycastHitsCount == 0) return null;
        RaycastHit hitInfo = playerObject.raycastHits[0];
        if (hitInfo.distance > currentInteractionRange) return null;
        return Utils.getPropBehaviour<PlatformBehaviour>(hitInfo.transform);
    }
}
