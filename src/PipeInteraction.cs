/*
 * Drives the in-game pipe tool: each frame it reads the player's raycast hits and mouse input,
 * shows hologram previews and HUD prompts, and queues pipe actions on the input action manager.
 * InnerUpdate is a two-phase state machine. With no anchor it offers to remove broken pipes, move,
 * cut or delete existing pipes, or pick a start point. With an anchor, either a real connection
 * point or a free "fake" position, it previews the next segment to a pipe end or a wall surface.
 * When the straight segment is blocked it searches for a wall-hugging detour of up to a few
 * segments. ModeUpdate refreshes every hologram after InnerUpdate, which invalidates them first,
 * so only what the current frame set stays visible.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering;

public unsafe partial class PipeInteraction : InteractionMode
{
	public Camera mainCamera;

	public GameObject pipeHologramPrefab;

	public Material goodPlacement;

	public Material badPlacement;

	public Transform placementMarker;

	/// <summary>
	/// Preview of the segment being placed. The move and slice hovers reuse it to mark the span
	/// that would be removed.
	/// </summary>
	FakePipeBody temporaryPipeBody;

	/// <summary>
	/// Detour segment previews. Five are created in SetupMode, and ShowPipeMoveHologram reuses
	/// index 0 as the short stub marking the pipe's new end.
	/// </summary>
	private FakePipeBody[] altPathHolograms;

	/// <summary>
	/// Anchor when building from an existing connection point. Every path that sets it or
	/// buildingFromFake leaves the other cleared, so at most one anchor kind is active.
	/// </summary>
	ConnectionPointNetworkIdentifier? buildingFromHandle;

	/// <summary>
	/// True when the anchor is a free position (fakeBuildFromPos, fakeBuildFromPipeType) rather
	/// than a connection point; set by surface starts and by moves whose dragged endpoint is
	/// deleted.
	/// </summary>
	bool buildingFromFake;

	Vector3 fakeBuildFromPos;

	PipeType fakeBuildFromPipeType;

	/// <summary>
	/// Length limit passed to CanPlacePipe.Check for both anchor kinds.
	/// </summary>
	public float maxPipeLength = 20f;

	/// <summary>
	/// Overwritten by every GetPlacementHeight call; the detour search uses it as the top of the
	/// lift range.
	/// </summary>
	public float maxPlacementHeight = 1f;

	/// <summary>
	/// Width factor applied to the red marker showing a removed span, so it draws slightly wider
	/// than the pipe it covers.
	/// </summary>
	[SerializeField]
	float removedSpanWidthScale = 1.1f;

	/// <summary>
	/// Length of the new-end stub in ShowPipeMoveHologram, as a fraction of the pipe diameter.
	/// </summary>
	[SerializeField]
	float newEndMarkerLength = 0.2f;

	public override ResearchId requiredResearch => ResearchId.Base;

	/// <summary>
	/// Sphere preview shown only while choosing a surface start point.
	/// </summary>
	GameObject startSphereHologram;

	MeshRenderer startSphereRenderer;

	/// <summary>
	/// Layer mask for the overlap test that decides whether a surface start point is clear.
	/// </summary>
	const int StartSphereMask = -21002;

	public bool DEBUG_NO_COST;

	/// <summary>
	/// Height step from 0 to 7, changed by the scroll wheel. It persists across frames and pipe
	/// types, and is reset to 0 whenever a Big pipe is built.
	/// </summary>
	int pipePlacementStep;

	public override string GetUIID()
	{
		return "pipe-mode";
	}

	public override string GetEnglishName()
	{
		return "Pipe manipulation mode";
	}

	public override TooltipRequestTags RequestedTooltipTags => TooltipRequestTags.PipeConnection;

	/// <summary>
	/// Builds the preview objects once. invalidate followed by refreshMesh leaves each hologram
	/// with nothing to draw until a frame positions it.
	/// </summary>
	public override void SetupMode(VisualElement root)
	{
		base.SetupMode(root);
		SUtil.DebugAssert(pipeHologramPrefab != null);
		temporaryPipeBody = Instantiate(pipeHologramPrefab).GetComponent<FakePipeBody>();
		altPathHolograms = new FakePipeBody[5];
		for (int i = 0; i < altPathHolograms.Length; i++)
		{
			altPathHolograms[i] = Instantiate(pipeHologramPrefab).GetComponent<FakePipeBody>();
			altPathHolograms[i].invalidate();
			altPathHolograms[i].refreshMesh();
		}

		startSphereHologram = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		startSphereHologram.name = "StartSphereHologram";
		// The preview keeps no collider, so it cannot be hit by the player's raycasts or by its
		// own CheckSphere test.
		Destroy(startSphereHologram.GetComponent<Collider>());
		// Uses the pipe hologram's layer so the sphere renders the same way as the other previews.
		startSphereHologram.layer = temporaryPipeBody.gameObject.layer;
		startSphereRenderer = startSphereHologram.GetComponent<MeshRenderer>();
		startSphereRenderer.shadowCastingMode = ShadowCastingMode.Off;
		startSphereRenderer.receiveShadows = false;
		startSphereHologram.SetActive(false);

		buildingFromHandle = null;
		buildingFromFake = false;
		// A zero scale is how this class hides the placement marker; InnerUpdate zeroes it every
		// frame and only the surface branches give it size.
		placementMarker.localScale = new Vector3(0f, 0f, 0f);
	}

	public override void ActivateMode()
	{
		base.ActivateMode();
	}

	/// <summary>
	/// Leaving the mode drops any anchor, so re-entering always starts with nothing anchored.
	/// </summary>
	public override void DeactivateMode()
	{
		base.DeactivateMode();
		temporaryPipeBody.invalidate();
		buildingFromHandle = null;
		buildingFromFake = false;
		temporaryPipeBody.refreshMesh();
		for (int i = 0; i < altPathHolograms.Length; i++)
		{
			altPathHolograms[i].invalidate();
			altPathHolograms[i].refreshMesh();
		}
		startSphereHologram.SetActive(false);
		cameFromSuperTool = false;
		placementMarker.localScale = new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// InnerUpdate only sets hologram endpoints; the meshes are rebuilt here afterwards, including
	/// the invalidated ones, which hides every preview the frame did not use.
	/// </summary>
	public override bool ModeUpdate()
	{
		var res = InnerUpdate();
		temporaryPipeBody.refreshMesh();
		for (int j = 0; j < altPathHolograms.Length; j++)
			altPathHolograms[j].refreshMesh();
		return res;
	}

	/// <summary>
	/// Hides every preview and the marker; unlike DeactivateMode it keeps the current anchor.
	/// </summary>
	public override void UpdateHighlight()
	{
		temporaryPipeBody.invalidate();
		temporaryPipeBody.refreshMesh();
		for (int j = 0; j < altPathHolograms.Length; j++)
		{
			altPathHolograms[j].invalidate();
			altPathHolograms[j].refreshMesh();
		}
		startSphereHologram.SetActive(false);
		placementMarker.localScale = new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// Returns true on frames where the anchor changes or a pipe is committed. Deletions, hovers
	/// and blocked placements return false.
	/// </summary>
	public bool InnerUpdate()
	{
		var world = PiperMain.p.game.world;
		// Prompts, marker and start sphere are reset first, so only the branch taken this frame
		// sets them.
		gameHud.ChangeRightClickPrompt("", true, "");
		gameHud.ChangeLeftClickPrompt("", true, "");
		gameHud.ChangeScrollWheelPrompt("", true);
		placementMarker.localScale = new Vector3(0f, 0f, 0f);
		startSphereHologram.SetActive(false);
		// Left Control switches the tool between variants: cut instead of move on pipes, surface
		// starts, no detour search, and an extended end point when placing on surfaces.
		bool canBuildMultiSegment = Input.GetKey(KeyCode.LeftControl);
		// buildingFrom is null both with no handle and when tryGet yields no point; the code then
		// falls back to the fake anchor or to the no-anchor phase.
		ConnectionPoint* buildingFrom = buildingFromHandle.HasValue ? buildingFromHandle.Value.tryGet(world) : null;
		temporaryPipeBody.invalidate();
		for (int i = 0; i < altPathHolograms.Length; i++) altPathHolograms[i].invalidate();

		if (buildingFrom != null && buildingFrom->body() != null)
			temporaryPipeBody.fromPos = buildingFrom->body().transform.position;
		else if (buildingFromFake)
			temporaryPipeBody.fromPos = fakeBuildFromPos;

		// No-anchor phase: broken pipes are checked first, then pipe bodies, then pipe ends, then
		// Ctrl surface starts.
		if (buildingFrom == null && !buildingFromFake)
		{
			if (cameFromSuperTool)
			{
				// When cameFromSuperTool is set and nothing is anchored, the selector is told to
				// skip to mode 0; this frame still continues below.
				FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
			}

			var playerObject = PiperMain.p.game.playerObject;
			// Only the nearest hit inside interactDistance counts for broken pipes.
			if (playerObject.raycastHitsCount > 0 && playerObject.raycastHits[0].distance < interactDistance)
			{
				var hoveredObject = playerObject.raycastHits[0].collider;
				var brokenComponent = hoveredObject.GetComponentInParent<BrokenPipeBehaviour>();
				if (brokenComponent != null)
				{
					gameHud.ChangeLeftClickPrompt("", true, "");
					gameHud.ChangeRightClickPrompt("Remove broken pipe", true, "");
					gameHud.SetCrosshairStyle(CrosshairStyle.PipeRemove);
					if (InputFixed.GetMouseButtonDown(1))
					{
						PiperMain.p.game.inputActionManager.add(new DeletePropData {prop = new PropNetworkIdentifier(brokenComponent)});
						return false;
					}
				}
			}
			var hitPipe = CheckPipeUnderCursor();
			if (hitPipe.actual && canBuildMultiSegment)
			{
				// With Ctrl held, a hovered pipe switches to cut and run removal instead of move
				// and segment removal.
				return UpdatePipeSliceHover(world, hitPipe);
			}

			if (hitPipe.actual)
			{
				var farthestPoint = world.tryGet(hitPipe.farthest);
				if (farthestPoint != null)
				{
					farthestPoint->currentItemType.ToString();
				}

				ShowPipeMoveHologram(world, hitPipe);

				gameHud.ChangeLeftClickPrompt("Move pipe", true, "");
				gameHud.ChangeRightClickPrompt("Remove pipe segment", true, "");
				gameHud.SetCrosshairStyle(CrosshairStyle.PipeEdit);
				// Move: the pipe is disconnected at connection.a, and building resumes from the
				// endpoint farther from the cursor, so the player drags the far end to a new spot.
				if (InputFixed.GetMouseButtonDown(0))
				{
					var closestPoint = world.tryGet(hitPipe.pipe.connection.a);
					if (closestPoint != null && farthestPoint != null)
					{
						PiperMain.p.game.inputActionManager.addDisconnectPipe(world, closestPoint);
						// If the disconnect deletes the dragged endpoint, continue in fake-anchor mode
						// from the position captured here instead of keeping a handle to it.
						if (DisconnectDeletesEndpoint(world, farthestPoint))
						{
							buildingFromHandle = null;
							buildingFromFake = true;
							// Position and type are read here, before the queued disconnect runs,
							// because the point itself will no longer exist.
							fakeBuildFromPos = farthestPoint->getPosition(world);
							fakeBuildFromPipeType = farthestPoint->pipeType;
						}
						else
						{
							buildingFromHandle = new ConnectionPointNetworkIdentifier(world, farthestPoint);
						}
						PiperMain.p.game.soundEffectManager.playOnce("Ping");
					}
					return true;
				}

				// Right click removes the segment by disconnecting at connection.a and keeps the
				// tool in the no-anchor phase.
				if (InputFixed.GetMouseButtonDown(1))
				{
					var startPoint = world.tryGet(hitPipe.pipe.connection.a);
					if (startPoint != null)
					{
						PiperMain.p.game.inputActionManager.addDisconnectPipe(world, startPoint);
						PiperMain.p.game.soundEffectManager.playOnce("Delete");
					}
					return false;
				}

				return false;
			}
			var hoveredPipeConnection = CheckPipeEndUnderCursor();
			if (hoveredPipeConnection != null)
			{
				var owner = hoveredPipeConnection.getConnectionPoint();
				FluidPrototypeId currentItemType = owner->staticItemType;
				owner->connectionType.ToString();
				var fluidName = FluidPrototypes.instance[currentItemType].englishName;
				gameHud.ChangeLeftClickPrompt("Start new pipe", true, "");
				gameHud.SetCrosshairStyle(CrosshairStyle.PipeStart);
				var handle = hoveredPipeConnection.getConnectionPoint();
				// Only free ends can start a pipe; an already connected end shows the prompt but
				// ignores the click.
				if (InputFixed.GetMouseButtonDown(0) && !hoveredPipeConnection.IsAlreadyConnected())
				{
					buildingFromHandle = new ConnectionPointNetworkIdentifier(world, handle);
					PiperMain.p.game.soundEffectManager.playOnce("Ping");
					return true;
				}
			}
			else if (TryGetStartSurface(out var surfaceInfo))
			{
				return UpdateSurfaceStart(surfaceInfo);
			}
			return false;
		}
		// Anchored phase: every later path previews a segment from the anchor.
		gameHud.SetCrosshairStyle(CrosshairStyle.PipePlace);
		gameHud.ChangeRightClickPrompt("Cancel placing pipe");
		// Besides a right-click cancel, a real anchor that BuildingFromPointInvalid rejects drops
		// the anchor automatically.
		if (InputFixed.GetMouseButtonDown(1) || (buildingFrom != null && BuildingFromPointInvalid(buildingFrom)))
		{
			buildingFromHandle = null;
			buildingFromFake = false;
			PiperMain.p.game.soundEffectManager.playOnce("Back");
			return true;
		}

		var buildPipeType = buildingFrom != null ? buildingFrom->pipeType : fakeBuildFromPipeType;
		// The source passed to addPipe is the real point, or a position identifier built from the
		// fake anchor.
		var buildSource = buildingFrom != null
			? (PipeTargetNetworkIdentifier)buildingFrom
			: PipeTargetNetworkIdentifier.FromPosition(fakeBuildFromPos, fakeBuildFromPipeType);
		// Despite the variable name, this is the radius from pipeTypeRadii; pipeScale doubles it
		// to get the drawn thickness.
		var pipeDiameter = Constants.pipeTypeRadii[buildPipeType];
		temporaryPipeBody.pipeScale = pipeDiameter * 2f;
		// Big pipes have a fixed height; GetPlacementHeight pins their step at 0.
		bool canSetHeight	    = buildPipeType != PipeType.Big;
		var actualPlacementHeight = GetPlacementHeight(buildPipeType);
		var buildFromPos = buildingFrom != null
			? buildingFrom->getPosition(world)
			: fakeBuildFromPos;
		var info3 = default(Vector3?);
		ConnectionPoint* info4 = null;
		// When the anchor is an intermediate connection, info3 and info4 record the point on the
		// node's other side. Later angle checks then keep the new pipe from folding back on the
		// existing one.
		if (buildingFrom != null && buildingFrom->connectionType == ConnectionPointType.IntermediateConnection)
		{
			var oppositePoint = NodeLogic.intermediateGetOtherSide(world, buildingFrom);
			var connectedTo = oppositePoint->connectedTo;
			var connectedToPtr = connectedTo.tryGetPointer();
			if (connectedToPtr != null)
			{
				info3 = connectedToPtr->getPosition(world);
				info4 = connectedToPtr;
			}
		}

		var hoveredPipeEnd = CheckPipeEndUnderCursor();
		if (hoveredPipeEnd != null)
		{
			// A size mismatch is rejected before any other check, with the preview drawn red to
			// the hovered end.
			if (hoveredPipeEnd.getConnectionPoint()->pipeType != buildPipeType)
			{
				temporaryPipeBody.toPos = hoveredPipeEnd.transform.position;
				UpdatePipeMeshMaterial(false);
				gameHud.ChangeLeftClickPrompt("Connect pipe", false, "Pipe sizes do not match");
				gameHud.SetCrosshairStyle(CrosshairStyle.PipeNotAllowed);
				return false;
			}

			if (!hoveredPipeEnd.IsAlreadyConnected() && (buildingFrom == null || buildingFrom->body().CanConnectTo(hoveredPipeEnd)))
			{
				temporaryPipeBody.toPos = hoveredPipeEnd.transform.position;
				var result = CheckPlacement(buildingFrom, hoveredPipeEnd.getConnectionPoint());
				// Uses the anchor's other side as "before" for the angle check. For example,
				// before (0,0,0), anchor (1,0,0) and target (1,1,0) turn 90°, which is within the
				// default 110° and is accepted. A target at (0,0.1,0) turns about 174° and is
				// rejected, but allowAltPath stays true so a detour can be tried.
				if (result.canPlace && info3.HasValue && !IsAngleAcceptable(info3.Value, buildFromPos, hoveredPipeEnd.transform.position))
					result = new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
				if (result.canPlace)
				{
					var hoveredCP = hoveredPipeEnd.getConnectionPoint();
					// When the target is also an intermediate node, the same bend limit applies at
					// the target against the pipe already on its far side.
					if (hoveredCP->connectionType == ConnectionPointType.IntermediateConnection)
					{
						var hoveredConnected = NodeLogic.intermediateGetOtherSide(world, hoveredCP)->connectedTo.tryGetPointer();
						if (hoveredConnected != null && !IsAngleAcceptable(buildFromPos, hoveredPipeEnd.transform.position, hoveredConnected->getPosition(world)))
							result = new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
					}
				}
				// The detour search runs only for failures that allow it, and only without Ctrl. A
				// found route replaces the straight preview entirely; a failed search replaces the
				// error with the search's reason.
				if (!result.canPlace && result.allowAltPath && !canBuildMultiSegment)
				{
					bool altActionTaken;
					string altFail;
					// endNormal is passed as zero because a pipe end has no hit surface, so
					// TryFindAltPath looks for the nearest wall itself.
					if (TryFindAndShowAltPath(buildingFrom, buildPipeType, buildSource, buildFromPos, hoveredPipeEnd.transform.position, Vector3.zero, true, hoveredPipeEnd.getConnectionPoint(), actualPlacementHeight, pipeDiameter, info3, info4, out altActionTaken, out altFail))
					{
						temporaryPipeBody.invalidate();
						return altActionTaken;
					}
					result = new CanPlacePipeResult { canPlace = false, errorMessage = altFail };
				}
				if (result.canPlace)
				{
					// Cost is checked after geometry, so the shortage message only appears for an
					// otherwise valid placement, e.g. cost 7 with 4 held gives "Need 3 more
					// Obtainium".
					int cost = InputActionManager.calculatePipeCost(buildFromPos, hoveredPipeEnd.transform.position);
					int available = world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
					if (cost > available)
						result = new CanPlacePipeResult { canPlace = false, errorMessage = $"Need {cost - available} more Obtainium" };
				}
				UpdatePipeMeshMaterial(result.canPlace);
				gameHud.ChangeLeftClickPrompt("Connect pipe", result.canPlace, result.errorMessage);
				gameHud.SetCrosshairStyle(result.canPlace ? CrosshairStyle.PipePlace : CrosshairStyle.PipeNotAllowed);
				if (!result.canPlace)
				{
					return false;
				}

				if (InputFixed.GetMouseButtonDown(0))
				{
					// Connecting to an existing end finishes the run, so both anchors are cleared.
					PiperMain.p.game.inputActionManager.addPipe(buildSource, hoveredPipeEnd.getConnectionPoint());
					buildingFromHandle = null;
					buildingFromFake = false;
					return true;
				}
				return false;
			}
			return false;
		}
		else
		{
			var placementInfo = Utils.GetAttachSurfaceAtCursor(interactDistance);
			// Surfaces that do not allow pipes are treated as no surface, which leads to the
			// free-floating preview at the end.
			if (!placementInfo.placeTypes.HasFlag(PlacementTargetProvider.PlacementTypes.Pipes))
				placementInfo.valid = false;
			if (placementInfo.valid)
			{
				if (canSetHeight)
				{
					gameHud.ChangeScrollWheelPrompt("Adjust height");
				}

				// The end point floats above the surface along its normal by the scroll-selected
				// height; the marker scales to that height to show the gap.
				var buildingPosition = placementInfo.position + (placementInfo.normal * actualPlacementHeight);
				temporaryPipeBody.toPos = buildingPosition;

				// Update placement marker
				placementMarker.position = placementInfo.position;
				placementMarker.eulerAngles = Utils.alignObjectToSurface(placementInfo.normal);
				placementMarker.localScale = new Vector3(.1f, actualPlacementHeight, .1f);

                var result = CheckPlacement(buildingFrom, buildingPosition);

				if (canBuildMultiSegment)
				{
					// With Ctrl the end is pushed past the cursor by the radius value along the
					// segment direction. For example, from (0,0,0) to (2,0,0) with 0.1 gives
					// (2.1,0,0). The placement check then uses that extended point.
					var dirToEndPoint = (temporaryPipeBody.toPos - temporaryPipeBody.fromPos).normalized;
					var endPointOffset = dirToEndPoint * pipeDiameter;
					temporaryPipeBody.toPos += endPointOffset;
				}

				result = CheckPlacement(buildingFrom, temporaryPipeBody.toPos);
				if (result.canPlace && info3.HasValue && !IsAngleAcceptable(info3.Value, buildFromPos, temporaryPipeBody.toPos))
					result = new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
				if (!result.canPlace && result.allowAltPath && !canBuildMultiSegment)
				{
					bool altActionTaken;
					string altFail;
					// Here the surface normal is known, so it is passed through and no wall search
					// is needed at the end.
					if (TryFindAndShowAltPath(buildingFrom, buildPipeType, buildSource, buildFromPos, temporaryPipeBody.toPos, placementInfo.normal, false, null, actualPlacementHeight, pipeDiameter, info3, info4, out altActionTaken, out altFail))
					{
						temporaryPipeBody.invalidate();
						return altActionTaken;
					}
					result = new CanPlacePipeResult { canPlace = false, errorMessage = altFail };
				}
				if (result.canPlace)
				{
					int cost = InputActionManager.calculatePipeCost(buildFromPos, temporaryPipeBody.toPos);
					int available = world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
					if (cost > available)
						result = new CanPlacePipeResult { canPlace = false, errorMessage = $"Need {cost - available} more Obtainium" };
				}
				UpdatePipeMeshMaterial(result.canPlace);
				gameHud.ChangeLeftClickPrompt("Place pipe", result.canPlace, result.errorMessage);
				gameHud.SetCrosshairStyle(result.canPlace ? CrosshairStyle.PipePlace : CrosshairStyle.PipeNotAllowed);
				if (!result.canPlace)
				{
					return false;
				}

				if (InputFixed.GetMouseButtonDown(0))
				{
					// addPipe returns the handle of the new free end, so the next segment
					// continues from it and the player can chain segments.
					buildingFromHandle = PiperMain.p.game.inputActionManager.addPipe(buildSource, temporaryPipeBody.toPos);
					buildingFromFake = false;
					return true;
				}
				return false;
			}
		}
		// Reached only when neither a pipe end nor a valid surface is hovered; the preview follows
		// the cursor in red.
		UpdateCurrentPipeEndpoint();
		UpdatePipeMeshMaterial(false);

		return false;
	}

	/// <summary>
	/// Maps the scroll step to a height above the surface and updates maxPlacementHeight. For
	/// example, with a radius of 0.1, minH is 0.11 and stepWidth is (0.78 − 0.11) / 7 ≈ 0.0957, so
	/// step 3 gives about 0.397. maxPlacementHeight becomes minH + 8 steps ≈ 0.876, one step past
	/// the highest selectable height.
	/// </summary>
	private float GetPlacementHeight(PipeType pipeType)
	{
		if (pipeType == PipeType.Big)
		{
			pipePlacementStep = 0;
		}
		else
		{
			var scroll = InputFixed.mouseScrollDelta.y;
			if (scroll != 0f)
			{
				// Any nonzero scroll moves at least one step. For example, a delta of 0.3 gives +1
				// and −2.4 gives −2, before the clamp to 0–7.
				pipePlacementStep += (int) Mathf.Sign(scroll) * Mathf.Max(1, Mathf.RoundToInt(Mathf.Abs(scroll)));
			}
		}
		pipePlacementStep = Math.Clamp(pipePlacementStep, 0, 7);
		float minH = Constants.pipeTypeRadii[pipeType] + 0.01f;
		float stepWidth = (0.78f - minH) / 7f;
		maxPlacementHeight = minH + 8f * stepWidth;
		return minH + pipePlacementStep * stepWidth;
	}

	/// <summary>
	/// Surface starts need Ctrl held and goalData.hasBeenToSubstrateMaker; otherwise info stays
	/// null and false is returned.
	/// </summary>
	private bool TryGetStartSurface(out Utils.PlacementInfo info)
	{
		info = null;
		if (!Input.GetKey(KeyCode.LeftControl) || !PiperMain.p.game.world.data.goalData.hasBeenToSubstrateMaker)
			return false;
		info = Utils.GetAttachSurfaceAtCursor(interactDistance);
		return info.valid && info.placeTypes.HasFlag(PlacementTargetProvider.PlacementTypes.Pipes);
	}

	/// <summary>
	/// Previews a free start point for a Normal pipe and, on click, makes it the fake anchor.
	/// </summary>
	private bool UpdateSurfaceStart(Utils.PlacementInfo info)
	{
		var pipeDiameter = Constants.pipeTypeRadii[PipeType.Normal];
		float actualPlacementHeight = GetPlacementHeight(PipeType.Normal);

		var buildingPosition = info.position + (info.normal * actualPlacementHeight);
		// The overlap sphere uses the radius value, and the hologram scale below uses twice that
		// value, so the drawn sphere matches the volume tested.
		var clear = !Physics.CheckSphere(buildingPosition, pipeDiameter, StartSphereMask, QueryTriggerInteraction.Ignore);

		startSphereHologram.transform.position = buildingPosition;
		startSphereHologram.transform.localScale = Vector3.one * (pipeDiameter * 2f);
		startSphereRenderer.sharedMaterial = clear ? goodPlacement : badPlacement;
		startSphereHologram.SetActive(true);

		placementMarker.position = info.position;
		placementMarker.eulerAngles = Utils.alignObjectToSurface(info.normal);
		placementMarker.localScale = new Vector3(.1f, actualPlacementHeight, .1f);

		gameHud.ChangeScrollWheelPrompt("Adjust height");
		gameHud.ChangeLeftClickPrompt("Start new pipe", clear, clear ? null : "Blocked");
		gameHud.SetCrosshairStyle(clear ? CrosshairStyle.PipeStart : CrosshairStyle.PipeNotAllowed);

		if (clear && InputFixed.GetMouseButtonDown(0))
		{
			buildingFromHandle = null;
			buildingFromFake = true;
			fakeBuildFromPos = buildingPosition;
			fakeBuildFromPipeType = PipeType.Normal;
			PiperMain.p.game.soundEffectManager.playOnce("Ping");
			return true;
		}
		return false;
	}

	public override bool ObjectOfInterestUnderCursor()
	{
		var playerObject = PiperMain.p.game.playerObject;
		if (TryGetStartSurface(out _)) return true;
		// Reports a target for any start surface, pipe body, pipe end or broken pipe in reach,
		// using the same helpers InnerUpdate uses.
		return playerObject.raycastHitsCount > 0 && playerObject.raycastHits[0].distance <= interactDistance &&
			(CheckPipeUnderCursor().actual ||
			 CheckPipeEndUnderCursor() != null ||
			 playerObject.raycastHits[0].collider.GetComponentInParent<BrokenPipeBehaviour>() != null);
	}

	/// <summary>
	/// Walks the hits nearest first, skipping colliders outside the normal collision layer. The
	/// first relevant hit decides: a connection collider gives its point, and a rack connector
	/// gives its free point. An intermediate sphere gives the first of its node's two points with
	/// no connection, or null if both are taken. Any other collider, or a hit at or beyond
	/// interactDistance, gives null.
	/// </summary>
	ConnectionPointBody CheckPipeEndUnderCursor()
	{
		var playerObject = PiperMain.p.game.playerObject;
		for (int i = 0; i < playerObject.raycastHitsCount; i++)
		{
			if ((1 << playerObject.raycastHits[i].collider.gameObject.layer & Constants.LAYER_NORMAL_COLLISION) == 0)
				continue;
			if (playerObject.raycastHits[i].distance >= interactDistance)
				return null;
			var collider = playerObject.raycastHits[i].collider.GetComponent<ConnectionInteractionCollider>();
			if (collider != null)
				return collider.GetConnectionPoint();
			var rackConnectorCollider = playerObject.raycastHits[i].collider.GetComponent<RackConnectorCollider>();
			if (rackConnectorCollider != null)
				return rackConnectorCollider.GetFreePoint();
			var intermediatePipeSphereBehaviour = playerObject.raycastHits[i].collider.GetComponentInParent<IntermediatePipeSphereBehaviour>();
			if (intermediatePipeSphereBehaviour == null)
				break;
			Prop* ptr = intermediatePipeSphereBehaviour.propHandle.p;
			Node* node = PiperMain.p.game.world.get(ptr->getNode(0));
			ConnectionPoint* connectionPoint = PiperMain.p.game.world.get(node->getConnectionPoint(0));
			ConnectionPoint* connectionPoint2 = PiperMain.p.game.world.get(node->getConnectionPoint(1));
			if (connectionPoint->connectedTo == ConnectionPointHandle.Null)
			{
				return connectionPoint->body();
			}
			if (!(connectionPoint2->connectedTo == ConnectionPointHandle.Null))
				break;
			return connectionPoint2->body();
		}
		return null;
	}

	/// <summary>
	/// Result of CheckPipeUnderCursor. When actual is false, the other fields are unset.
	/// </summary>
	class PipeHit
	{
		public bool actual;
		public PipeBody pipe;
		public ConnectionPointHandle farthest;
		public ConnectionPointHandle closest;
		public Vector3 hitPoint;
	}

	/// <summary>
	/// Only the first hit on the normal collision layer is considered, and only if it is in reach
	/// and redirects to a PipeBody. The endpoint nearer the hit becomes closest. For example, a hit
	/// 1 from a and 3 from b makes b farthest; equal distances also pick b.
	/// </summary>
	PipeHit CheckPipeUnderCursor()
	{
		var playerObject = PiperMain.p.game.playerObject;
		var pipeHit = new PipeHit();
		for (int i = 0; i < playerObject.raycastHitsCount; i++)
		{

			if ((1 << playerObject.raycastHits[i].collider.gameObject.layer & Constants.LAYER_NORMAL_COLLISION) == 0)
				continue;
			if (playerObject.raycastHits[i].distance >= interactDistance)
				break;
			var component = playerObject.raycastHits[i].collider.GetComponent<PipeBodySelectionRedirect>();
			if (component == null)
				break;
			var pipeBody = component.redirectTo;
			if (pipeBody == null)
				break;
			pipeHit.pipe = pipeBody;
			Vector3 intersectionPoint = playerObject.raycastHits[i].point;
			Vector3 a = PiperMain.p.game.world.get(pipeBody.connection.a)->getPosition(PiperMain.p.game.world);
			Vector3 b = PiperMain.p.game.world.get(pipeBody.connection.b)->getPosition(PiperMain.p.game.world);
			float distToA = Vector3.Distance(intersectionPoint, a);
			float distToB = Vector3.Distance(intersectionPoint, b);

			if (distToA > distToB)
			{
				pipeHit.farthest = pipeBody.connection.a;
				pipeHit.closest = pipeBody.connection.b;
			}
			else
			{
				pipeHit.farthest = pipeBody.connection.b;
				pipeHit.closest = pipeBody.connection.a;
			}

			pipeHit.hitPoint = playerObject.raycastHits[i].point;
			pipeHit.actual = true;
			break;
		}
		return pipeHit;
	}

	/// <summary>
	/// Projects the cursor hit onto the segment from the closest to the farthest endpoint. The part
	/// back to the closest endpoint is drawn red as the span that goes away, and a short green stub
	/// marks where the pipe's new end would start.
	/// </summary>
	void ShowPipeMoveHologram(World world, PipeHit hitPipe)
	{
		ConnectionPoint *farthestPoint = world.tryGet(hitPipe.farthest);
		ConnectionPoint *closestPoint = world.tryGet(hitPipe.closest);
		if (farthestPoint == null || closestPoint == null)
		{
			return;
		}

		var segmentStart = closestPoint->getPosition(world);
		var segmentEnd = farthestPoint->getPosition(world);
		var segmentDelta = segmentEnd - segmentStart;
		float totalLength = segmentDelta.magnitude;
		if (totalLength < 0.001f)
		{
			return;
		}

		var segmentDirection = segmentDelta / totalLength;
		// Clamping keeps the projection on the segment, so a hit past either end maps to that end.
		float hoverOffset = Mathf.Clamp(Vector3.Dot(hitPipe.hitPoint - segmentStart, segmentDirection), 0f, totalLength);
		var projectedPoint = segmentStart + segmentDirection * hoverOffset;
		float pipeDiameter = Constants.pipeTypeRadii[farthestPoint->pipeType] * 2f;
		float markerDiameter = pipeDiameter * removedSpanWidthScale;

		if (hoverOffset > 0.001f)
		{
			temporaryPipeBody.fromPos = projectedPoint;
			temporaryPipeBody.toPos = segmentStart;
			temporaryPipeBody.pipeScale = markerDiameter;
			UpdatePipeMeshMaterial(false);
		}

		// The stub is newEndMarkerLength times the pipe diameter, but never past the farthest
		// endpoint. For example, a radius of 0.1 gives diameter 0.2 and a stub of 0.04, drawn 0.22
		// wide with the default scale factor.
		var newEndLength = Mathf.Min(pipeDiameter * newEndMarkerLength, totalLength - hoverOffset);
		if (newEndLength > 0.001f)
		{
			var marker = altPathHolograms[0];
			marker.fromPos = projectedPoint;
			marker.toPos = projectedPoint + segmentDirection * newEndLength;
			marker.pipeScale = markerDiameter;
			marker.pipeMesh.GetComponent<MeshRenderer>().material = goodPlacement;
		}
	}

	// Ctrl over a pipe: shows the span that a cut there takes out (PipeSlice); left click cuts it, if the Obtainium for
	// the pieces left behind is there, right click removes the pipe's whole run through its intermediate spheres.
	bool UpdatePipeSliceHover(World world, PipeHit hitPipe)
	{
		ConnectionPoint* a = world.tryGet(hitPipe.pipe.connection.a);
		ConnectionPoint* b = world.tryGet(hitPipe.pipe.connection.b);
		if (a == null || b == null)
		{
			return false;
		}

		// PipeSlice.Evaluate gives both the removed span to draw and the Obtainium change the cut
		// causes.
		PipeSliceResult slice = PipeSlice.Evaluate(world, a, b, hitPipe.hitPoint);
		temporaryPipeBody.fromPos = slice.removedFrom;
		temporaryPipeBody.toPos = slice.removedTo;
		temporaryPipeBody.pipeScale = Constants.pipeTypeRadii[a->pipeType] * 2f * removedSpanWidthScale;
		UpdatePipeMeshMaterial(false);

		// A cut is allowed while the stock plus the delta stays at zero or above. For example, 10
		// held with a delta of −12 gives −2, which is not allowed.
		bool affordable = world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) + slice.obtainiumDelta >= 0;
		gameHud.ChangeLeftClickPrompt("Cut pipe", affordable, affordable ? "" : "Not enough Obtainium");
		gameHud.ChangeRightClickPrompt("Remove pipe run", true, "");
		gameHud.SetCrosshairStyle(CrosshairStyle.PipeRemove);
		if (InputFixed.GetMouseButtonDown(0) && affordable)
		{
			PiperMain.p.game.inputActionManager.addSlicePipe(world, a, hitPipe.hitPoint);
			PiperMain.p.game.soundEffectManager.playOnce("Delete");
		}
		else if (InputFixed.GetMouseButtonDown(1))
		{
			PiperMain.p.game.inputActionManager.addDeletePipeRun(world, a);
			PiperMain.p.game.soundEffectManager.playOnce("Delete");
		}
		return false;
	}

	// True when an intermediate endpoint has nothing connected on its other side,
	// so disconnecting it removes the endpoint.
	static bool DisconnectDeletesEndpoint(World world, ConnectionPoint* end)
	{
		if (end->connectionType != ConnectionPointType.IntermediateConnection)
			return false;
		// The other side's connectedTo is looked up; no point there means nothing else holds the
		// node.
		var other = NodeLogic.intermediateGetOtherSide(world, end)->connectedTo;
		return world.tryGet(other) == null;
	}

	/// <summary>
	/// Without a real anchor, the check runs from the fake position and type. Reach is measured
	/// from this component's transform against interactDistance.
	/// </summary>
	CanPlacePipeResult CheckPlacement(ConnectionPoint* buildingFrom, ConnectionPoint* to)
	{
		return buildingFrom == null
			? CanPlacePipe.Check(fakeBuildFromPos, fakeBuildFromPipeType, to, transform.position, interactDistance, maxPipeLength)
			: CanPlacePipe.Check(buildingFrom, to, transform.position, interactDistance, maxPipeLength);
	}

	CanPlacePipeResult CheckPlacement(ConnectionPoint* buildingFrom, Vector3 to)
	{
		return buildingFrom == null
			? CanPlacePipe.Check(fakeBuildFromPos, fakeBuildFromPipeType, to, transform.position, interactDistance, maxPipeLength)
			: CanPlacePipe.Check(buildingFrom, to, transform.position, interactDistance, maxPipeLength);
	}

	/// <summary>
	/// Treats a missing anchor, or one whose connectedTo is not null, as a reason to drop the
	/// anchor.
	/// </summary>
	bool BuildingFromPointInvalid(ConnectionPoint* buildingFrom)
	{
		if (buildingFrom == null)
			return true;
		return buildingFrom->connectedTo != null;
	}

	/// <summary>
	/// Only recolours the main preview; detour holograms get their material in
	/// TryFindAndShowAltPath.
	/// </summary>
	void UpdatePipeMeshMaterial(bool good)
	{
		temporaryPipeBody.pipeMesh.GetComponent<MeshRenderer>().material = good ? goodPlacement : badPlacement;
	}

	/// <summary>
	/// Ends the preview at the first hit in reach, or 3 units in front of the camera when nothing
	/// is in reach.
	/// </summary>
	void UpdateCurrentPipeEndpoint()
	{
		var player = PiperMain.p.game.playerObject;
		if (player.raycastHitsCount == 0 || player.raycastHits[0].distance >= interactDistance)
			temporaryPipeBody.toPos = mainCamera.transform.position + mainCamera.transform.forward * 3f;
		else
			temporaryPipeBody.toPos = player.raycastHits[0].point;
	}

	/// <summary>
	/// On success, waypoints holds the start, any corner or detour points, and the end, in order.
	/// </summary>
	struct AltPathResult
	{
		public bool found;
		public List<Vector3> waypoints;
		public string failReason;
	}

	/// <summary>
	/// Resolves wall normals for both ends, then asks TryBuildPath for a route that stays on or
	/// near those walls. A zero normal means no wall was found within 1.5 times maxHeight, e.g.
	/// about 1.31 for a maxHeight of 0.876. The search starts with wallsLeft 0, so only the direct
	/// corner or same-plane detour is tried here.
	/// </summary>
	AltPathResult TryFindAltPath(Vector3 startPos, Vector3 endPos, Vector3 endNormal, float actualPlacementHeight, float maxHeight, Vector3? prevPipePos, float pipeRadius, ConnectionPoint* ignoreStartCP, ConnectionPoint* ignoreEndCP, ConnectionPoint* ignorePrevCP, bool allowHeightRaise)
	{
		// startPos / endPos are pipe surface points, not wall surfaces.
		// The wall is within the placement height of them; search a bit further for safety.
		var surfaceStartNormal = FindNearestWallNormal(startPos, maxHeight * 1.5f);
		// endNormal is already the hit surface normal 
		if (endNormal == Vector3.zero)
			endNormal = FindNearestWallNormal(endPos, maxHeight * 1.5f);

		if (surfaceStartNormal == Vector3.zero)
			return new AltPathResult { found = false, failReason = "No wall surface near start" };
		if (endNormal == Vector3.zero)
			return new AltPathResult { found = false, failReason = "No wall surface near end" };

		var minSegLength = pipeRadius * 2f + 0.01f;
		var waypoints = new List<Vector3> { startPos };
		if (!TryBuildPath(
			waypoints,
			startPos, surfaceStartNormal,
			endPos, endNormal,
			0, actualPlacementHeight, maxHeight, pipeRadius, prevPipePos, minSegLength,
			ignoreStartCP, ignoreEndCP, ignorePrevCP, allowHeightRaise))
		{
			return new AltPathResult { found = false, failReason = "No route found" };
		}

		// For intermediate-connection ends, check the angle from the last alt-path segment to the existing wire.
		if (ignoreEndCP != null && ignoreEndCP->connectionType == ConnectionPointType.IntermediateConnection)
		{
			var world = PiperMain.p.game.world;
			// waypoints[Count − 2] is the last point before the end, so the check covers the final
			// bend into the existing pipe at the target.
			var existingConn = (*NodeLogic.intermediateGetOtherSide(world, ignoreEndCP)).connectedTo.tryGetPointer();
			if (existingConn != null && !IsAngleAcceptable(waypoints[waypoints.Count - 2], endPos, existingConn->getPosition(world)))
				return new AltPathResult { found = false, failReason = "Pipe path blocked" };
		}

		return new AltPathResult { found = true, waypoints = waypoints };
	}

	// Recursive wall-detour helper. At each depth level, casts in 4 perpendicular directions to find
	// a reachable wall corner, then recurses until reaching the target wall (wallsLeft == 0).
	// Waypoints are appended to the list in order; waypoints[^1] is always the last point added.
	// incomingFromPos is the position of the preceding segment's from (waypoints[^2] inside,
	// or the real from when this is the first recursive step).
	bool TryBuildPath(
		List<Vector3> waypoints,
		Vector3 curPos, Vector3 curNormal,
		Vector3 endPos, Vector3 endNormal,
		int wallsLeft, float height, float maxHeight, float pipeRadius, Vector3? incomingFromPos,
		float minSegLength, ConnectionPoint* ignoreStartCP, ConnectionPoint* ignoreEndCP, ConnectionPoint* ignorePrevCP,
		bool allowHeightRaise)
	{
		// Layer mask for the raycasts that look for the next wall.
		int mask = 32832;
		// Walls are only looked for within eight times the placement height.
		var searchDist = height * 8f;
		// The bend check needs the point before the current last waypoint. While only the start is
		// in the list, that is the caller's incomingFromPos.
		Vector3? IncomingPos() => waypoints.Count >= 2 ? waypoints[waypoints.Count - 2] : incomingFromPos;

		if (wallsLeft == 0)
		{
			// Target wall: intersect planes or detour in the same plane
			var intersection = Vector3.Cross(curNormal, endNormal);
			// For unit normals this catches walls within about 6° of parallel. They have no usable
			// corner line, so a same-plane detour is tried instead. Anchor points to ignore are
			// only passed on while the path is still at its start.
			if (intersection.sqrMagnitude < 0.01f)
			{
				return TrySamePlaneDetour(waypoints, waypoints[waypoints.Count - 1], curNormal, endPos, height, maxHeight, pipeRadius, minSegLength, IncomingPos(),
					waypoints.Count == 1 ? ignoreStartCP : null, ignoreEndCP, waypoints.Count == 1 ? ignorePrevCP : null, allowHeightRaise);
			}

			// The corner is taken on the two planes' intersection line, at the point nearest the
			// midpoint between current and end positions.
			var planeIsect = FindCornerPoint(curPos, curNormal, endPos, endNormal, (curPos + endPos) * .5f);
			if (!planeIsect.HasValue)
				return false;
			if (!IsReasonableCornerPoint(planeIsect.Value, waypoints[0], endPos))
				return false;
			if (Vector3.Distance(waypoints[waypoints.Count - 1], planeIsect.Value) < minSegLength)
				return false;
			if (Vector3.Distance(planeIsect.Value, endPos) < minSegLength)
				return false;
			// The angle at the last waypoint between the incoming segment and the segment to the corner must be acceptable.
			var prevBeforeIsect = IncomingPos();
			if (prevBeforeIsect.HasValue && !IsAngleAcceptable(prevBeforeIsect.Value, waypoints[waypoints.Count - 1], planeIsect.Value))
				return false;
			waypoints.Add(planeIsect.Value);
			// The segment planeIsect→endPos must not create a jagged angle with the preceding segment.
			if (!IsAngleAcceptable(waypoints[waypoints.Count - 2], planeIsect.Value, endPos))
			{
				// The corner is removed again so a failed attempt leaves the list as it was.
				waypoints.RemoveAt(waypoints.Count - 1);
				return false;
			}
			waypoints.Add(endPos);
			return true;
		}

		// Intermediate wall(s): four perpendicular directions
		var perpDirs = GetPerpDirs(curNormal);
		foreach (var dir in perpDirs)
		{
			if (!Physics.Raycast(curPos, dir, out var hit, searchDist, mask))
				continue;

			var wallNormal = hit.normal;
			// The hit normal is flipped if needed to face back toward curPos, so the next wall
			// plane sits on the pipe's side.
			if (Vector3.Dot(wallNormal, curPos - hit.point) < 0)
				wallNormal = -wallNormal;

			// Planes are offset from the wall surfaces by the placement height, so corners lie
			// where the pipe's centre line runs.
			var nextWallPos = hit.point + wallNormal * height;

			// Corner between current plane and next wall
			var corner = FindCornerPoint(curPos, curNormal, nextWallPos, wallNormal, (curPos + nextWallPos) * .5f);
			if (corner == null || !IsReasonableCornerPoint(corner.Value, waypoints[0], endPos))
				continue;
			if (Vector3.Distance(waypoints[waypoints.Count - 1], corner.Value) < minSegLength)
				continue;
			var currentIncomingPos = IncomingPos();
			if (currentIncomingPos != null && !IsAngleAcceptable(currentIncomingPos.Value, waypoints[waypoints.Count - 1], corner.Value))
				continue;

			waypoints.Add(corner.Value);

			// Deeper levels get no incoming position and no start-side anchors, because the bend
			// and ignore rules for the start only apply to the first segment.
			if (TryBuildPath(waypoints, nextWallPos, wallNormal, endPos, endNormal, wallsLeft - 1, height, maxHeight, pipeRadius, null, minSegLength, null, ignoreEndCP, null, allowHeightRaise))
				return true;

			// Backtracks so the next direction starts from the same list.
			waypoints.RemoveAt(waypoints.Count - 1);
		}

		return false;
	}

	/// <summary>
	/// Returns true whenever a route is found and clear, even if it cannot be afforded or reached.
	/// The caller then shows only the route; actionTaken is true only on the click that commits it.
	/// </summary>
	bool TryFindAndShowAltPath(
		ConnectionPoint* buildingFrom, PipeType buildPipeType, PipeTargetNetworkIdentifier buildSource,
		Vector3 startPos, Vector3 endPos, Vector3 endNormal, bool endIsExistingPoint,
		ConnectionPoint* endConnectionPoint, float actualPlacementHeight, float pipeRadius,
		Vector3? prevPipePos, ConnectionPoint* prevCP,
		out bool actionTaken, out string failReason)
	{
		actionTaken  = false;
		failReason   = null;
		var altResult = TryFindAltPath(startPos, endPos, endNormal, actualPlacementHeight, maxPlacementHeight, prevPipePos, pipeRadius,
			buildingFrom, endIsExistingPoint ? endConnectionPoint : null, prevCP,
			buildPipeType != PipeType.Big);
		if (!altResult.found)
		{
			failReason = altResult.failReason;
			return false;
		}

		var waypointList = altResult.waypoints;
		if (!AreAllSegmentsClear(waypointList, buildingFrom, endIsExistingPoint ? endConnectionPoint : null, pipeRadius, prevCP))
		{
			failReason = "Route blocked";
			return false;
		}

		// Total cost is the sum of the per-segment costs, so a three-point route costs
		// calculatePipeCost(w0, w1) plus calculatePipeCost(w1, w2).
		int segmentCount = waypointList.Count - 1;
		int totalCost = 0;
		for (int ci = 0; ci < segmentCount; ci++)
			totalCost += InputActionManager.calculatePipeCost(waypointList[ci], waypointList[ci + 1]);
		int availableObtainium = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
		bool costOk = totalCost <= availableObtainium;
		// Reach is measured to the route's end, not to its first corner.
		bool inRange = Vector3.SqrMagnitude(transform.position - endPos) < interactDistance * interactDistance;
		bool placeable = costOk && inRange;
		string disabledReason = !inRange ? "Point out of range" : !costOk ? $"Need {totalCost - availableObtainium} more Obtainium" : null;
		var altMat = placeable ? goodPlacement : badPlacement;
		// Holograms for indices at or past segmentCount keep the invalidation from the start of
		// InnerUpdate.
		for (int ci = 0; ci < altPathHolograms.Length; ci++)
		{
			if (ci < segmentCount)
			{
				altPathHolograms[ci].fromPos = waypointList[ci];
				altPathHolograms[ci].toPos = waypointList[ci + 1];
				altPathHolograms[ci].pipeScale = pipeRadius * 2f;
				altPathHolograms[ci].pipeMesh.GetComponent<MeshRenderer>().material = altMat;
			}
		}

		string countText = segmentCount == 1 ? "1 segment" : $"{segmentCount} segments";
		string actionText = endIsExistingPoint ? "Connect" : "Place";
		gameHud.ChangeLeftClickPrompt($"{actionText} pipe ({countText})", placeable, disabledReason);
		gameHud.SetCrosshairStyle(placeable ? CrosshairStyle.PipePlace : CrosshairStyle.PipeNotAllowed);
		if (placeable && InputFixed.GetMouseButtonDown(0))
		{
			var intermediatePoints = new List<Vector3>();
			// Only the inner waypoints are sent; the start is the anchor and the end is either the
			// existing point or a new free position.
			for (int wi = 1; wi < waypointList.Count - 1; wi++)
				intermediatePoints.Add(waypointList[wi]);
			PipeTargetNetworkIdentifier finalEnd = endIsExistingPoint
				? endConnectionPoint
				: (PipeTargetNetworkIdentifier) endPos;
			var lastHandle = PiperMain.p.game.inputActionManager.addMultiplePipes(buildSource, intermediatePoints, finalEnd);
			buildingFromFake = false;
			// Ending on an existing point finishes the run; ending on a surface continues building
			// from the new last end.
			if (endIsExistingPoint)
				buildingFromHandle = null;
			else
				buildingFromHandle = lastHandle;
			PiperMain.p.game.soundEffectManager.playOnce("Ping");
			actionTaken = true;
		}
		return true;
	}

	/// <summary>
	/// Casts along the six world axes and keeps the normal of the nearest hit, flipped to face pos.
	/// It returns the zero vector when nothing lies within searchRadius, which callers read as no
	/// wall.
	/// </summary>
	Vector3 FindNearestWallNormal(Vector3 pos, float searchRadius)
	{
		const int mask = 32832;
		var dirs = new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
		var best = float.MaxValue;
		var result = Vector3.zero;
		foreach (var dir in dirs)
		{
			if (!Physics.Raycast(pos, dir, out var hit, searchRadius, mask))
				continue;
			if (hit.distance >= best)
				continue;
			best = hit.distance;
			result = hit.normal;
			if (Vector3.Dot(result, pos - hit.point) < 0f)
				result = -result;
		}
		return result;
	}

	// Returns the corner: point on intersection line closest to referencePoint
	static Vector3? FindCornerPoint(Vector3 planeAPoint, Vector3 planeANormal, Vector3 planeBPoint, Vector3 planeBNormal, Vector3 referencePoint)
	{
		var lineDir = Vector3.Cross(planeANormal, planeBNormal);
		if (lineDir.sqrMagnitude < 1e-6f)
			return null;
		lineDir.Normalize();

		// Each plane is n·x = d. The line point is solved as a·nA + b·nB, which assumes unit
		// normals, as raycast normals are. For example, a floor with normal up through y = 0.3 and
		// a wall with normal +x through x = 0.3 give dot 0 and denom 1. That yields a = b = 0.3,
		// the point (0.3, 0.3, 0), and the line along −z; the reference point then sets the
		// position along z.
		var d1 = Vector3.Dot(planeANormal, planeAPoint);
		var d2 = Vector3.Dot(planeBNormal, planeBPoint);
		var dot = Vector3.Dot(planeANormal, planeBNormal);
		var denom = 1f - dot * dot;
		if (Mathf.Abs(denom) < 1e-6f)
			return null;

		var a = (d1 - d2 * dot) / denom;
		var b = (d2 - d1 * dot) / denom;
		var pointOnLine = a * planeANormal + b * planeBNormal;

		var dot2 = Vector3.Dot(referencePoint - pointOnLine, lineDir);
		return pointOnLine + dot2 * lineDir;
	}

	/// <summary>
	/// Rejects corners far from the route. For example, with start and end 2 apart, the corner must
	/// lie within 6 of both.
	/// </summary>
	static bool IsReasonableCornerPoint(Vector3 corner, Vector3 start, Vector3 end)
	{
		float segLen = Vector3.Distance(start, end);
		return Vector3.Distance(corner, start) <= segLen * 3f
			&& Vector3.Distance(corner, end) <= segLen * 3f;
	}

	// Perpendicular directions in a plane, 4 ways
	static Vector3[] GetPerpDirs(Vector3 normal)
	{
		var cross1 = Vector3.Cross(normal, Vector3.up);
		if (cross1.sqrMagnitude < 0.01f)
			cross1 = Vector3.Cross(normal, Vector3.forward);
		cross1.Normalize();
		var cross2 = Vector3.Cross(cross1, normal).normalized;
		return new[] { cross1, -cross1, cross2, -cross2 };
	}

	// Returns true if the angle at corner between the incoming and outgoing segments is <= maxAngle.
	// Signature takes only position triples (no normals) so it works directly with
	// current plane pos, corner pos, next wall pos — the normals are irrelevant for the angle.
	static bool IsAngleAcceptable(Vector3 before, Vector3 corner, Vector3 after, float maxAngle = 110f)
	{
		var d1 = (corner - before).normalized;
		var d2 = (after - corner).normalized;
		return Vector3.Angle(d1, d2) <= maxAngle;
	}

	// Returns true when every segment of the complete waypoint list — including the final connection back to
	// the hovered pipe/existing point — is free of blocking colliders.
	// prevCP is the pipe CP that the pipe is being pulled off (first waypoint is in the middle of its surface).
	static bool AreAllSegmentsClear(List<Vector3> waypoints, ConnectionPoint* startCP, ConnectionPoint* endCP, float pipeRadius, ConnectionPoint* prevCP)
	{
		int last = waypoints.Count - 2;
		for (int i = 0; i <= last; i++)
		{
			var csCP = i == 0 ? startCP : null;
			var epCP = i == last ? endCP : null;
			var pcCP = i == 0 ? prevCP : null;
			if (!IsSegmentClear(waypoints[i], waypoints[i + 1], pipeRadius, csCP, epCP, pcCP))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Sweeps a sphere of half the radius value along the segment. Hits on pipes or node colliders
	/// tied to the anchor points are skipped, and any other hit blocks. A segment shorter than
	/// 0.001 counts as clear.
	/// </summary>
	static bool IsSegmentClear(Vector3 from, Vector3 to, float pipeRadius, ConnectionPoint* ignoreFromCP, ConnectionPoint* ignoreToCP, ConnectionPoint* ignoreFromPrevCP = null)
	{
		var dir = to - from;
		float len = dir.magnitude;
		if (len < 0.001f)
			return true;
		dir /= len;
		var hits = Physics.SphereCastAll(from, pipeRadius * 0.5f, dir, len, Constants.LAYER_NORMAL_COLLISION);
		foreach (var hit in hits)
		{
			var pipeBody = hit.transform.GetComponentInParent<PipeBody>();
			if (pipeBody != null)
			{
				// Allow overlap with pipes connected to any of the three anchor points (covers intermediate chains)
				if (ignoreFromCP != null && (pipeBody.connection.a.p == ignoreFromCP || pipeBody.connection.b.p == ignoreFromCP)) continue;
				if (ignoreToCP != null && (pipeBody.connection.a.p == ignoreToCP || pipeBody.connection.b.p == ignoreToCP)) continue;
				if (ignoreFromPrevCP != null && (pipeBody.connection.a.p == ignoreFromPrevCP || pipeBody.connection.b.p == ignoreFromPrevCP)) continue;
				// Also allow overlap with pipes on the same intermediate node (straight wires through an inline node).
				if (ignoreFromCP != null && ignoreFromCP->connectionType == ConnectionPointType.IntermediateConnection &&
				    (pipeBody.connection.a.p->owner == ignoreFromCP->owner || pipeBody.connection.b.p->owner == ignoreFromCP->owner)) continue;
				if (ignoreToCP != null && ignoreToCP->connectionType == ConnectionPointType.IntermediateConnection &&
				    (pipeBody.connection.a.p->owner == ignoreToCP->owner || pipeBody.connection.b.p->owner == ignoreToCP->owner)) continue;
				if (ignoreFromCP != null && (pipeBody.connection.a.p->owner == ignoreFromCP->owner && pipeBody.connection.b.p->owner == ignoreFromCP->owner)) continue;
				if (ignoreToCP != null && (pipeBody.connection.a.p->owner == ignoreToCP->owner && pipeBody.connection.b.p->owner == ignoreToCP->owner)) continue;
			}
			var intSphere = hit.transform.GetComponentInParent<IntermediatePipeSphereBehaviour>();
			if (intSphere != null)
			{
				var sphereNodeHandle = intSphere.getNode()->getHandleToSelf();
				if (ignoreFromCP != null && ignoreFromCP->owner == sphereNodeHandle) continue;
				if (ignoreToCP != null && ignoreToCP->owner == sphereNodeHandle) continue;
			}
			var rackConn = hit.transform.GetComponentInParent<RackConnectorCollider>();
			if (rackConn != null)
			{
				var rackNodeHandle = rackConn.getNode()->getHandleToSelf();
				if (ignoreFromCP != null && ignoreFromCP->owner == rackNodeHandle) continue;
				if (ignoreToCP != null && ignoreToCP->owner == rackNodeHandle) continue;
			}
			var connCol = hit.transform.GetComponentInParent<ConnectionInteractionCollider>();
			if (connCol != null)
			{
				var colNodeHandle = connCol.GetConnectionPoint().owner.getNode()->getHandleToSelf();
				if (ignoreFromCP != null && ignoreFromCP->owner == colNodeHandle) continue;
				if (ignoreToCP != null && ignoreToCP->owner == colNodeHandle) continue;
			}
			return false;
		}
		return true;
	}

	// Detour within the wall plane: try a single waypoint shifted sideways and/or raised off the wall.
	static bool TrySamePlaneDetour(
		List<Vector3> waypoints,
		Vector3 from, Vector3 wallNormal, Vector3 to,
		float minHeight, float maxHeight, float pipeRadius, float minSegLength, Vector3? prevBefore,
		ConnectionPoint* ignoreFromCP, ConnectionPoint* ignoreToCP, ConnectionPoint* ignorePrevCP,
		bool allowHeightRaise)
	{
		// Candidates slide sideways within the wall plane, perpendicular to the span, and
		// optionally lift off the wall along its normal.
		var span = Vector3.ProjectOnPlane(to - from, wallNormal);
		if (span.sqrMagnitude < 0.001f)
			return false;
		var spanDir = span.normalized;
		var slideDir = Vector3.Cross(wallNormal, spanDir).normalized;
		float directDist = Vector3.Distance(from, to);
		float liftRange = maxHeight - minHeight;
		// Four lift samples are tried when raising is allowed and the range exceeds the radius.
		// For example, a range of 0.766 gives lifts of 0, 0.255, 0.511 and 0.766; otherwise only 0
		// is tried.
		int heightSamples = allowHeightRaise && liftRange > pipeRadius ? 4 : 1;
		float[] heights = new float[heightSamples];
		for (int i = 0; i < heightSamples; i++)
			heights[i] = heightSamples > 1 ? liftRange * i / (heightSamples - 1) : 0f;
		var slideOffsets = new[] { 0f, pipeRadius * 3f, pipeRadius * 6f, pipeRadius * 10f, directDist * .5f, directDist * .8f };
		var commonPoint = (from + to) * .5f;
		foreach (var extraH in heights)
		{
			foreach (var offset in slideOffsets)
			{
				// Zero slide with zero lift is the straight line that already failed, so it is
				// skipped.
				if (offset == 0f && extraH == 0f) continue;
				var signs = offset == 0f ? new[] { 1 } : new[] { 1, -1 };
				// The first candidate that passes every check wins, so lower lifts, smaller slides
				// and the positive side are preferred in that order.
				foreach (var sign in signs)
				{
					var wp = commonPoint + slideDir * (offset * sign) + wallNormal * extraH;
					if (Vector3.Distance(from, wp) < minSegLength || Vector3.Distance(wp, to) < minSegLength) continue;
					if (prevBefore.HasValue && !IsAngleAcceptable(prevBefore.Value, from, wp)) continue;
					if (!IsAngleAcceptable(from, wp, to)) continue;
					if (!IsSegmentClear(from, wp, pipeRadius, ignoreFromCP, null, ignorePrevCP)) continue;
					if (!IsSegmentClear(wp, to, pipeRadius, null, ignoreToCP)) continue;
					waypoints.Add(wp);
					waypoints.Add(to);
					return true;
				}
			}
		}
		return false;
	}
}
