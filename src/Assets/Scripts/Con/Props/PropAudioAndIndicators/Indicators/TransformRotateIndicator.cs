/*
 * Rotates the target by onRotation in local Euler angles when on, and restores the local rotation
 * recorded at Initialize when off.
 */
using UnityEngine;

public class TransformRotateIndicator : BaseIndicator {
	public Transform target;
	private Quaternion _offRotation;
	public Vector3 onRotation;

	protected override void Initialize() {
		_offRotation = target.localRotation;
	}

	protected override void SetStateOn(bool skip = false) {
		base.SetStateOn(skip);

		target.Rotate(onRotation);
	}

	protected override void SetStateOff(bool skip = false) {
		base.SetStateOff(skip);

		target.localRotation = _offRotation;
	}
}
