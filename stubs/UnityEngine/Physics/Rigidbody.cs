// Stands in for UnityEngine.Rigidbody, RigidbodyConstraints and HingeJoint: they keep what is set; nothing is simulated.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotation = 112,
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public RigidbodyConstraints constraints;
    }

    public class HingeJoint : Component
    {
        public Vector3 axis = Vector3.right;
        public float connectedMassScale = 1f;
    }
}
