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
		Prop* ptr = propHandle.tryGetPointer();
		if (ptr != null)
		{
			World world = PiperMain.p.game.world;
			State = ((!PropLogic.inputsConnected(world, ptr)) ? ReclaimerState.Offline : (ptr->getUpgraded(0) ? (ptr->getUpgraded(1) ? ReclaimerState.IdleSatisfied : ReclaimerState.Working) : ReclaimerState.NeedsImplant));
			bool up = State == ReclaimerState.IdleSatisfied || (State == ReclaimerState.Working && WorkingPodUp(world, ptr));
			SetPodTarget(up, skip);
		}
	}

	private unsafe bool WorkingPodUp(World world, Prop* prop)
	{
		float num = (podUpY - podDownY) / Mathf.Max(podSpeed, 0.01f);
		float num2 = PropLogic.implantReclaimerCycleProgress(world, prop, out ulong _);
		float num3 = num / 5f;
		return num2 < Mathf.Max(0.5f, 1f - num3);
	}

	private void SetPodTarget(bool up, bool skip)
	{
		if (!(pod == null) && (!_podTargetSet || up != _podTargetUp || skip))
		{
			_podTargetSet = true;
			_podTargetUp = up;
			float num = (up ? podUpY : podDownY);
			_podTween?.Kill();
			Vector3 localPosition = pod.localPosition;
			if (skip)
			{
				localPosition.y = num;
				pod.localPosition = localPosition;
				return;
			}
			float duration = Mathf.Abs(localPosition.y - num) / Mathf.Max(podSpeed, 0.01f);
			_podTween = pod.DOLocalMoveY(num, duration).SetEase(Ease.InOutSine);
		}
	}
}
