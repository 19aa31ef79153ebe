/*
 * Runs the cryopod that ends a game. CanUse gates both highlighting and interaction. Interacting
 * marks the pod used and requests a deferred save with the finished suffix, and the save then
 * calls PlaySequence. PlaySequence queues the end-sequence action and puts the player into the end
 * sequence. It then moves the camera onto cameraTarget and closes the lid, and finally hands off
 * to the teleport effects, which lead to the post-game screen.
 */
using DG.Tweening;
using UnityEngine;

public class CryopodBehaviour : PropBehaviour, IInteractable, IGetHighlighted
{
	public string verbText = "Return to cryosleep";

	public HologramObject highlight;

	public float cameraMoveDuration = 2f;

	public Ease cameraMoveEase = Ease.InOutSine;

	public Transform cameraTarget;

	public Transform lid;

	public float lidCloseDuration = 1.5f;

	public Ease lidCloseEase = Ease.InOutQuad;

	private bool used;

	public const string finishedSaveSuffix = "-finished";

	public CryopodBehaviour()
		: base(PropPrototypeId.Cryopod)
	{
	}

	/// <summary>
	/// Looks up the prefab child named TargetPoint, turns its position into prefab-local space,
	/// then rotates it by the prop's rotation and offsets it by the prop's position; without such a
	/// child the prop's own position is returned.
	/// </summary>
	public unsafe static Vector3 getTargetPoint(Prop* prop)
	{
		Transform prefabTransform = PropPrototypes.instance[PropPrototypeId.Cryopod].prefab.transform;
		Vector3 localTargetPoint = Vector3.zero;
		Transform[] children = prefabTransform.GetComponentsInChildren<Transform>(includeInactive: true);
		foreach (Transform child in children)
		{
			if (child.name == "TargetPoint")
			{
				localTargetPoint = prefabTransform.InverseTransformPoint(child.position);
				break;
			}
		}
		return (Vector3)prop->position + Quaternion.Euler((Vector3)prop->eulerRotation) * localTargetPoint;
	}

	private void Awake()
	{
		// PlaySequence tweens both transforms, so missing references fail here at wake rather than
		// at the end of the game.
		SUtil.ReleaseAssert(cameraTarget != null);
		SUtil.ReleaseAssert(lid != null);
		if (highlight != null)
		{
			highlight.gameObject.SetActive(false);
		}
	}

	private bool CanUse()
	{
		PiperGame game = PiperMain.p.game;
		// The pod is usable only once, only in single player or as multiplayer host, and only
		// before the end sequence has started; even then ShipVoyage.ArrivalBeatsCryoFailure must
		// return true.
		if (!used && (game.IsSinglePlayer() || game.IsHostingMP()) && !game.world.data.goalData.endSequenceStarted)
		{
			return ShipVoyage.ArrivalBeatsCryoFailure();
		}
		return false;
	}

	public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		text = verbText;
		// The verb itself is always enabled; whether the pod can actually be used is decided by
		// IsInteractable.
		actionEnabled = true;
		errorMessage = "";
	}

	public bool IsHighlightable(InteractionMode interactionMode)
	{
		// Only finger interaction highlights the pod.
		if (interactionMode is FingerInteraction)
		{
			return CanUse();
		}
		return false;
	}

	public bool IsInteractable(InteractionMode interactionMode)
	{
		return CanUse();
	}

	public void Interact(InteractionMode interactionMode)
	{
		// used is set before the deferred save, so CanUse already returns false while the save is
		// pending and a second interaction cannot start it again.
		used = true;
		PiperMain.p.game.SaveGameDeferred(PlaySequence, finishedSaveSuffix);
	}

	private void PlaySequence()
	{
		PiperMain.p.game.inputActionManager.add(new StartEndSequenceData());
		FirstPersonController playerObject = PiperMain.p.game.playerObject;
		playerObject.EnterEndSequence();
		HighlightOff();
		Transform characterCamera = playerObject.characterCamera.transform;
		// The effects director is looked up once and captured by the completion callback below.
		TeleportEffectsDirector effects = Object.FindFirstObjectByType<TeleportEffectsDirector>();
		Sequence sequence = DOTween.Sequence();
		// Append followed by Join runs the camera move and rotation together; the lid tween
		// appended next starts only after both finish.
		sequence.Append(characterCamera.DOMove(cameraTarget.position, cameraMoveDuration).SetEase(cameraMoveEase));
		sequence.Join(characterCamera.DORotateQuaternion(cameraTarget.rotation, cameraMoveDuration).SetEase(cameraMoveEase));
		sequence.Append(lid.DOLocalRotateQuaternion(Quaternion.identity, lidCloseDuration).SetEase(lidCloseEase));
		// Linking the sequence to this game object ties its lifetime to the pod.
		sequence.SetLink(gameObject);
		sequence.OnComplete(delegate
		{
			effects.PlayEndSequence(PiperMain.p.goToPostGame);
		});
	}

	public void HighlightOn()
	{
		if (highlight != null)
		{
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

	GameObject IGetHighlighted.GetGameObject()
	{
		return gameObject;
	}

	GameObject IInteractable.GetGameObject()
	{
		return gameObject;
	}
}
