/*
 * Drives the visuals of a collector crafter that links to a scrubber. RefreshLinkState runs on
 * reset and on visual updates; it decides whether the link is active and records the scrubber's
 * target point. Update eases a blend value toward 1 or 0, and ApplyHeadPose moves the laser head
 * from its start pose to the link point, aiming it at the target. While the effect is shown, two
 * cylinders are also stretched between the head and the target.
 */
using UnityEngine;

public class CollectorBehaviour : SlotCrafterBehavior, IAmMovable
{
	public Transform linkPoint;

	public Transform laserHead;

	public GameObject laserEffect;

	public Transform laserOuter;

	public Transform laserCore;

	/// <summary>
	/// The shader property id and the single property block are static, so every collector shares
	/// them; the block is created on first use in PlaceLaserCylinder.
	/// </summary>
	private static readonly int IntensityId = Shader.PropertyToID("_Intensity");

	private static MaterialPropertyBlock _laserProps;

	private Vector3 _headStartLocalPos;

	private Quaternion _headStartLocalRot;

	private bool _active;

	private Vector3 _targetPoint;

	private float _blend;

	public override bool IsRefundable => true;

	public float outerWidth = 0.6f;

	public float coreWidth = 0.15f;

	public float headTweenDuration = 1.5f;

	public CollectorBehaviour()
		: base(PropPrototypeId.Collector)
	{
	}

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	/// <summary>
	/// Gives the link point in the collector prefab's local space, read from the registered prefab
	/// rather than from a placed instance.
	/// </summary>
	public static Vector3 prefabLinkPointOffset()
	{
		CollectorBehaviour collectorBehaviour = (CollectorBehaviour)PropPrototypes.instance[PropPrototypeId.Collector].prefab;
		return collectorBehaviour.transform.InverseTransformPoint(collectorBehaviour.linkPoint.position);
	}

	private void Awake()
	{
		if (!(laserHead == null))
		{
			_headStartLocalPos = laserHead.localPosition;
			_headStartLocalRot = laserHead.localRotation;
		}
	}

	public override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		RefreshLinkState();
		// Snapping the blend makes a reset show the final pose at once instead of tweening toward
		// it.
		_blend = (_active ? 1f : 0f);
		ApplyHeadPose();
	}

	public override void updateVisualisation()
	{
		base.updateVisualisation();
		RefreshLinkState();
	}

	private unsafe void RefreshLinkState()
	{
		World world = PiperMain.p.game.world;
		Prop* scrubber = PropLogic.findLinkedScrubber(world, propHandle.p);
		// The link is active only if a scrubber is found and the collector is active; when no
		// scrubber is found, the previous target point is kept.
		_active = scrubber != null && PropLogic.collectorActive(world, propHandle.p);
		if (scrubber != null)
		{
			_targetPoint = ReactorLinks.scrubberTargetPoint(scrubber);
		}
		if (laserEffect != null)
		{
			laserEffect.SetActive(_active);
		}
	}

	public override void Update()
	{
		base.Update();
		if (!(laserHead == null))
		{
			// This is the fraction of the full tween covered in one frame: with a duration of 1.5
			// s and 0.02 s frames, the blend moves about 0.013 per frame. A duration of zero or
			// less snaps in one step.
			float step = ((headTweenDuration > 0f) ? (Time.deltaTime / headTweenDuration) : 1f);
			_blend = Mathf.MoveTowards(_blend, _active ? 1f : 0f, step);
			ApplyHeadPose();
		}
	}

	private void ApplyHeadPose()
	{
		if (!(laserHead == null) && !(linkPoint == null))
		{
			float t = Mathf.SmoothStep(0f, 1f, _blend);
			Transform parent = laserHead.parent;
			Vector3 targetLocalPos = parent.InverseTransformPoint(linkPoint.position);
			// While the blend is falling back to rest, the head keeps aiming at the target so that
			// it turns away smoothly; the rest rotation is used only once the blend reaches 0.
			Quaternion targetLocalRot = (_active || _blend > 0f) ? (Quaternion.Inverse(parent.rotation) * Quaternion.LookRotation((_targetPoint - linkPoint.position).normalized)) : _headStartLocalRot;
			laserHead.localPosition = Vector3.Lerp(_headStartLocalPos, targetLocalPos, t);
			laserHead.localRotation = Quaternion.Slerp(_headStartLocalRot, targetLocalRot, t);
			if (laserEffect != null && laserEffect.activeSelf)
			{
				ApplyLaser();
			}
		}
	}

	private void ApplyLaser()
	{
		Vector3 position = laserHead.position;
		Vector3 toTarget = _targetPoint - position;
		float magnitude = toTarget.magnitude;
		// Drawing is skipped when the head is within 0.01 of the target, which also avoids
		// dividing by a near-zero length.
		if (!(magnitude < 0.01f))
		{
			// InverseLerp clamps, so intensity is 0 at or below the minimum distance and 1 at or
			// beyond the maximum.
			float intensity = Mathf.InverseLerp(Constants.collectorMinDistance, Constants.collectorMaxDistance, magnitude);
			Quaternion rotation = Quaternion.LookRotation(toTarget / magnitude) * Quaternion.Euler(90f, 0f, 0f);
			Vector3 mid = position + toTarget * 0.5f;
			PlaceLaserCylinder(laserOuter, mid, rotation, outerWidth, magnitude, intensity);
			PlaceLaserCylinder(laserCore, mid, rotation, coreWidth, magnitude, intensity);
		}
	}

	private void PlaceLaserCylinder(Transform cylinder, Vector3 mid, Quaternion rotation, float width, float length, float intensity)
	{
		if (!(cylinder == null))
		{
			float effectScale = laserEffect.transform.lossyScale.x;
			cylinder.SetPositionAndRotation(mid, rotation);
			// Dividing by the effect's world x scale cancels parent scaling, so 0.6 under a 2x
			// scale becomes a local 0.3; the y scale is half the beam length, so a mesh two units
			// tall spans the full beam.
			cylinder.localScale = new Vector3(width, length * 0.5f, width) / effectScale;
			if (_laserProps == null)
			{
				_laserProps = new MaterialPropertyBlock();
			}
			Renderer cylinderRenderer = cylinder.GetComponent<Renderer>();
			cylinderRenderer.GetPropertyBlock(_laserProps);
			_laserProps.SetFloat(IntensityId, intensity);
			cylinderRenderer.SetPropertyBlock(_laserProps);
		}
	}
}
