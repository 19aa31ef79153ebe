/*
 * Console that activates a light bridge and shows its state. Update acts only when the prop's
 * active flag differs from the cached _lastActive; it then drives the active indicator and
 * updateScreen, which writes sector, access level and colour into the second material's property
 * block. Interacting queues an ActivateLightBridgeData action and marks the HUD tooltip dirty.
 * Interaction and highlighting are both allowed only while the bridge is inactive. The hologram's
 * state shows whether the world has sufficient access.
 */
using UnityEngine;

public class LightBridgeControllerBehaviour : PropBehaviour, IInteractable, IGetHighlighted
{
	/// <summary>
	/// Material slot of the access screen; updateScreen skips renderers that have no material at
	/// this index.
	/// </summary>
	private const int AccessScreenMaterialIndex = 1;

	private static readonly int SectorPropertyID = Shader.PropertyToID("_Sector");

	private static readonly int AccessLevelPropertyID = Shader.PropertyToID("_AccessLevel");

	private static readonly int ColorPropertyID = Shader.PropertyToID("_Color");

	public LightBridge _editorOnlyBridge;

	public int _editorOnlyAccessLevel;

	public bool _editorOnlyStartsActive;

	public SectorId _editorOnlySector = SectorId.None;

	public HologramObject highlight;

	public BaseIndicator activeIndicator;

	public MeshRenderer displayRenderer;

	/// <summary>
	/// Created on first use and reused, so each screen update does not allocate a new block.
	/// </summary>
	private MaterialPropertyBlock _screenBlock;

	private bool _lastActive;

	private unsafe bool active => propHandle.p->data.lightBridgeController.active;

	public LightBridgeControllerBehaviour()
		: base(PropPrototypeId.LightBridgeController)
	{
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		if (highlight != null)
		{
			highlight.SetState(false);
			highlight.HologramVisibility(v: false);
		}
		// Seeding the cache here stops the next Update from replaying the same change with
		// animation.
		_lastActive = active;
		activeIndicator?.SetState(_lastActive, instant: true);
		updateScreen();
	}

	public override void Update()
	{
		if (active != _lastActive)
		{
			_lastActive = active;
			activeIndicator?.SetState(_lastActive);
			updateScreen();
		}
	}

	private unsafe void updateScreen()
	{
		if (!(displayRenderer == null) && displayRenderer.sharedMaterials.Length > AccessScreenMaterialIndex)
		{
			ref LightBridgeControllerExtraData lightBridgeController = ref propHandle.p->data.lightBridgeController;
			// Sectors without an entry in the colour table fall back to white.
			Color sectorColor = (Constants.sectorColors.TryGetValue(lightBridgeController.sector, out var color) ? color : Color.white);
			if (_screenBlock == null)
			{
				_screenBlock = new MaterialPropertyBlock();
			}
			displayRenderer.GetPropertyBlock(_screenBlock, AccessScreenMaterialIndex);
			// Negative sector values, read as sbyte, are clamped to 0.
			_screenBlock.SetFloat(SectorPropertyID, Mathf.Max((sbyte)lightBridgeController.sector, 0));
			// An active bridge always shows level 7 in lawn green. Otherwise it shows the stored
			// level, clamped at 0, in the sector colour.
			_screenBlock.SetFloat(AccessLevelPropertyID, lightBridgeController.active ? 7 : Mathf.Max(lightBridgeController.accessLevel, 0));
			_screenBlock.SetColor(ColorPropertyID, lightBridgeController.active ? Color.lawnGreen : sectorColor);
			displayRenderer.SetPropertyBlock(_screenBlock, AccessScreenMaterialIndex);
		}
	}

	private unsafe bool hasAccess => propHandle.p->data.lightBridgeController.hasSufficientAccess(PiperMain.p.game.world);

	public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		text = "Activate";
		actionEnabled = hasAccess;
		// The error text is empty whenever the action is allowed.
		errorMessage = (actionEnabled ? "" : "Insufficient access");
	}

	public void Interact(InteractionMode interactionMode)
	{
		// Once the bridge is active, further interactions queue nothing.
		if (!active)
		{
			ActivateLightBridgeData item = new ActivateLightBridgeData
			{
				prop = new PropNetworkIdentifier(this)
			};
			PiperMain.p.game.inputActionManager.add(item);
			Object.FindAnyObjectByType<GameHud>().MarkTooltipDirty();
		}
	}

	public bool IsHighlightable(InteractionMode interactionMode)
	{
        return interactionMode is FingerInteraction && !active;
	}

	public bool IsInteractable(InteractionMode interactionMode)
	{
		return !active;
	}

	public GameObject GetGameObject()
	{
		return base.gameObject;
	}

	public void HighlightOn()
	{
		if (!(highlight == null) && !active)
		{
			highlight.SetState(hasAccess);
			highlight.HologramVisibility(v: true);
		}
	}

	public void HighlightOff()
	{
		if (highlight != null)
		{
			highlight.HologramVisibility(v: false);
		}
	}
}
