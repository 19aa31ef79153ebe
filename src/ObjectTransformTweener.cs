using System;
using UnityEngine;

// Base of the components that tween their own transform (SinglePointOTT): Initialize keeps the pose the object was
// placed in, which the tweens start from; StartTween and KillTween start and stop them in the subclasses.
public abstract class ObjectTransformTweener : MonoBehaviour
{
    protected Vector3 startPos;
    protected Vector3 startEuler;
    private bool initialized;

    private void Awake()
    {
        // Skipped when Initialize already ran before Awake, so a pose captured earlier is not
        // overwritten.
        if (!initialized) Initialize();
    }

    /// <summary>
    /// Overrides must call this base, or initialized stays false and Awake or StartTween captures
    /// the pose again.
    /// </summary>
    public virtual void Initialize()
    {
        startPos = transform.position;
        startEuler = transform.eulerAngles;
        initialized = true;
    }

    // An object that hasn't woken yet (inactive) keeps its placed pose from here.
    public virtual void StartTween(Action onComplete)
    {
        if (!initialized) Initialize();
    }

    public virtual void KillTween()
    {
    }
}
