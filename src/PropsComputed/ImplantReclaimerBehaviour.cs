/*
 * Moves a reclaimer's pod up or down with DOTween according to a state read from the prop. Both
 * visual hooks call Apply, which sorts the prop into Offline, NeedsImplant, Working or
 * IdleSatisfied and picks a pod target. SetPodTarget then tweens the pod there, or snaps it there
 * on reset. The cached target and the running tween are shared state, so PrepareForPool kills the
 * tween and clears the cache before reuse.
 */
using DG.Tweening;
using UnityEngine;

public class ImplantReclaimerBehaviour : PropBehaviour, IAmMovable
{
	public Transform pod;

	public float podDownY = -0.2f;

	public float podUpY = 3.74f;

	public float podSpeed = 4f;

	private Tween _podTween;

	private bool _podTargetUp;

	private bool _podTargetSet;

	public ReclaimerState State { get; private set; }

	public override bool IsRefundable => true;

	public ImplantReclaimerBehaviour()
		: base(PropPrototypeId.ImplantReclaimer)
	{
	}

	PropHandle IAmMovable.GetHandle()
	{
		return propHandle;
	}

	GameObject IAmMovable.GetGameObject()
	{
		return base.gameObject;
	}

	public override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		Apply(skip: true);
	}

	public override void updateVisualisation()
	{
		base.updateVisualisation();
		Apply(skip: false);
	}

	public override void PrepareForPool()
	{
		base.PrepareForPool();
		_podTween?.Kill();
		_podTargetSet = false;
	}

	private unsafe void Apply(bool skip)
	{
		Prop* prop = propHandle.tryGetPointer();
		if (prop != null)
		{
			World world = PiperMain.p.game.world;
			// If the inputs are disconnected the state is Offline. Otherwise, no upgrade 0 means
			// NeedsImplant, upgrade 1 means IdleSatisfied, and anything else means Working.
			State = ((!PropLogic.inputsConnected(world, prop)) ? ReclaimerState.Offline : (prop->getUpgraded(0) ? (prop->getUpgraded(1) ? ReclaimerState.IdleSatisfied : ReclaimerState.Working) : ReclaimerState.NeedsImplant));
			bool up = State == ReclaimerState.IdleSatisfied || (State == ReclaimerState.Working && WorkingPodUp(world, prop));
			SetPodTarget(up, skip);
		}
	}

	private unsafe bool WorkingPodUp(World world, Prop* prop)
	{
		// With the defaults, travel takes 3.94 / 4 = 0.985 s, which is about 0.197 of the 5
		// divisor. The pod then stays up while cycle progress is under about 0.803, and the
		// threshold never drops below 0.5.
		float travelTime = (podUpY - podDownY) / Mathf.Max(podSpeed, 0.01f);
		float cycleProgress = PropLogic.implantReclaimerCycleProgress(world, prop, out ulong _);
		float travelFraction = travelTime / 5f;
		return cycleProgress < Mathf.Max(0.5f, 1f - travelFraction);
	}

	private void SetPodTarget(bool up, bool skip)
	{
		// A repeated target is ignored so a running tween is not restarted. A skip always
		// repositions, so every reset lands exactly on the target.
		if (!(pod == null) && (!_podTargetSet || up != _podTargetUp || skip))
		{
			_podTargetSet = true;
			_podTargetUp = up;
			float targetY = (up ? podUpY : podDownY);
			_podTween?.Kill();
			Vector3 localPosition = pod.localPosition;
			if (skip)
			{
				localPosition.y = targetY;
				pod.localPosition = localPosition;
				return;
			}
			// The duration scales with the remaining distance, so a reversal partway through moves
			// at the same speed.
			float duration = Mathf.Abs(localPosition.y - targetY) / Mathf.Max(podSpeed, 0.01f);
			_podTween = pod.DOLocalMoveY(targetY, duration).SetEase(Ease.InOutSine);
		}
	}
}
