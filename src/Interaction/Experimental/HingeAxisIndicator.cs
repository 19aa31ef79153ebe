/*
 * Switches a HingeJoint between two axes and frees or freezes the Rigidbody's rotation. Off uses
 * offAxis with rotation frozen, and on uses onAxis with rotation free.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(HingeJoint))]
public class HingeAxisIndicator : BaseIndicator
{
    private HingeJoint _joint;

    private Rigidbody _rigidbody;
    public Vector3 onAxis;
    public Vector3 offAxis;

    public bool falseStateRotationReset;

    protected override void Initialize()
    {
        _joint = GetComponent<HingeJoint>();
        _rigidbody = GetComponent<Rigidbody>();
        _joint.axis = offAxis;
        // The object starts frozen on offAxis, matching the off state before any state is set.
        _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        _joint.connectedMassScale = 0;
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        _rigidbody.constraints = RigidbodyConstraints.None;
        _joint.axis = onAxis;
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        _joint.axis = offAxis;

        // When falseStateRotationReset is set, turning off also snaps the local rotation back to
        // identity; freezing alone keeps whatever angle the object had.
        if (falseStateRotationReset)
        {
            _joint.transform.localRotation = Quaternion.identity;
        }
    }
}
