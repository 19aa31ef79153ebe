/*
 * Moves the target by onOffset from the position it had at Initialize, through a reusable, paused
 * DOTween tween; localMovement picks local or world space for both the recording and the move.
 */
using DG.Tweening;
using UnityEngine;

public class TranslationIndicator : BaseTweenIndicator {
	public Transform target;
	private Vector3 _offPosition;
	public Vector3 onOffset = Vector3.zero;
	public bool localMovement;

	protected override void Initialize() {
		if (localMovement) {
            _offPosition = target.localPosition;
        }
        else {
            _offPosition = target.position;
        }
		base.Initialize();
	}

	protected override void Deinitialize() {

		// Puts the target back at the recorded off position if it still exists.
		if (target != null) {
			if (localMovement) {
				target.localPosition = _offPosition;
			}
			else {
				target.position = _offPosition;
			}
		}
		base.Deinitialize();
	}

	protected override void SetupTween() {
        if (localMovement) {
            // Example: off position (0,1,0) with onOffset (0,0.5,0) tweens to (0,1.5,0).
            tween = target.DOLocalMove(_offPosition + onOffset, duration)
                                .SetEase(ease);
        }
        else {
            tween = target.DOMove(_offPosition + onOffset, duration)
                                .SetEase(ease);
        }
        tween.SetDelay(firstTimeDelay);
        // Kept after completing so it can be replayed; SetLink kills it when the target's
        // GameObject is destroyed.
        tween.SetAutoKill(false);
        tween.SetLink(target.gameObject);
        tween.Pause();
	}
}
