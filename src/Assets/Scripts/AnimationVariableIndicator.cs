/*
 * Every frame, feeds the inherited tween progress into the animator's motion float.
 */
using UnityEngine;

public class AnimationVariableIndicator : BaseTweenIndicator
{

    public Animator targetAnimator;

    void Update()
    {
        targetAnimator.SetFloat("motion", progress);
    }
}
