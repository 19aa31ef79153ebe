/*
 * Makes an animated character trail the toFollow object. It eases toward the target each frame, or
 * snaps to it when the gap exceeds teleportDistance. It turns at a capped rate toward its
 * horizontal movement and drives the Animator's Speed parameter from a smoothed horizontal speed.
 */
using UnityEngine;

public class OtherPlayerAnimatedCharacter : MonoBehaviour
{
    public GameObject toFollow;

    private Animator _animator;
    private int _animIDSpeed;
    private int _animIDGrounded;
    private int _animIDMotionSpeed;

    private float _animSpeed;
    
    [Tooltip("How quickly we catch up to the target. Higher = tighter, lower = smoother/laggier")]
    public float positionSmoothing = 15f;

    [Tooltip("Degrees per second")]
    public float turnSpeed = 540f;

    [Tooltip("Below this horizontal speed (m/s) we stop turning to face the movement direction")]
    public float minSpeedToTurn = 0.1f;

    [Tooltip("If the target is further than this, snap instead of smoothing")]
    public float teleportDistance = 10f;
    
    public float animSpeedChangeRate = 10f;

    void Start()
    {
        _animator = GetComponent<Animator>();
        _animIDSpeed = Animator.StringToHash("Speed");
        _animIDGrounded = Animator.StringToHash("Grounded");
        _animIDMotionSpeed = Animator.StringToHash("MotionSpeed");
        _animator.SetBool(_animIDGrounded, true);
        _animator.SetFloat(_animIDMotionSpeed, 1f);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        // Skips frames with no elapsed time, which also keeps the speed division below from
        // dividing by zero.
        if (dt <= 0f) return;

        Vector3 prevPos = transform.position;
        Vector3 target = toFollow.transform.position;

        Vector3 newPos;
        if ((target - prevPos).sqrMagnitude > teleportDistance * teleportDistance)
        {
            newPos = target;
        }
        else
        {
            // Frame-rate independent catch-up factor: with smoothing 15 at 60 frames per second it
            // is 1 - e^-0.25, about 0.22 of the remaining gap each frame.
            float t = 1f - Mathf.Exp(-positionSmoothing * dt);
            newPos = Vector3.Lerp(prevPos, target, t);
        }

        Vector3 delta = newPos - prevPos;
        delta.y = 0f;

        // Horizontal only, since y was zeroed; a snap yields one frame of very high speed, which
        // the smoothing below softens.
        float speed = delta.magnitude / dt;
        
        if (speed > minSpeedToTurn)
        {
            Quaternion desired = Quaternion.LookRotation(delta, Vector3.up);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, desired, turnSpeed * dt);
        }

        transform.position = newPos;

        _animSpeed = Mathf.Lerp(_animSpeed, speed, dt * animSpeedChangeRate);
        // Cuts tiny residual speeds to zero so the idle animation settles.
        if (_animSpeed < 0.01f) _animSpeed = 0f;
        
        _animator.SetFloat(_animIDSpeed, _animSpeed);
    }
    
    /// <summary>
    /// Empty receivers, so animation events named OnFootstep and OnLand have a method to call.
    /// </summary>
    private void OnFootstep(AnimationEvent animationEvent)
    {
    }

    private void OnLand(AnimationEvent animationEvent)
    {
    }
}
