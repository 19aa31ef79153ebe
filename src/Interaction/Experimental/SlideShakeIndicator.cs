/*
 * Replaces the inherited progress tween with a paused, reusable position shake of target, so the
 * inherited on and off states play the shake forward or backward.
 */
using DG.Tweening;
using UnityEngine;

public class SlideShakeIndicator : BaseTweenIndicator
{
	public Transform target;
	public Vector3 shakeStrength = Vector3.one;
	public int vibrato = 1;
	public float randomness = 1;
	public bool fadeOut = true;
	public ShakeRandomnessMode mode;

	protected override void SetupTween()
	{
		tween = target.DOShakePosition(duration, shakeStrength, vibrato, randomness, false, fadeOut, mode);

		tween.SetDelay(firstTimeDelay);
		tween.SetAutoKill(false);
		tween.SetLink(target.gameObject);

		tween.Pause();
	}
}
