using UnityEngine;

/// <summary>
/// Visual representation of another player: smooths toward the position and head rotation
/// received through UpdatePlayerData and drives the animator's movement, crouch and jump parameters.
/// </summary>
public class OtherPlayerBehaviour : MonoBehaviour
{
    public GameObject head;

    public PlayerText playerText;

    public GameObject visuals;

    const float positionSmoothing = 15f;
    const float turnSpeed = 540f; // degrees per second
    const float teleportDistance = 10f; // meters — beyond this, snap instead of smoothing

    const float animSpeedChangeRate = 10f;
    const float maxHeadPitch = 70f;
    const float maxHeadYaw = 80f;
    const float runSpeed = 9f;      // used to convert displacement to animator speed values

    const float jumpMinVerticalSpeed = 2f; // minimum vertical speed needed to count as an actual jump
    const float jumpDetectWindow = 0.3f;   // max seconds past takeoff still allowed to trigger the jump state

    const float freeFallDelay = 0.15f;     // extra airtime before the FreeFall state kicks in, so small hops don't flicker it

    // How far the visuals drop at full crouch.
    const float crouchDropDistance = 0.6f;
    const float crouchTweenSpeed = 4f; // full crouch down / fully up over 1 / crouchTweenSpeed seconds
    float standVisualsLocalY;     // visuals' localPosition.y with no crouch, captured in Awake
    float standPlayerTextLocalY;  // playerText's localPosition.y with no crouch, captured in Awake
    float crouchProgress; // 0 = fully standing, 1 = fully crouched
    bool wantsCrouch;

    Animator animator;
    Transform headBone;
    Vector3 targetPosition;
    Quaternion targetHeadRotation;
    bool hasTarget;

    float animForwardSpeed;
    float animLateralSpeed;

    int animIDForwardSpeed;
    int animIDLateralSpeed;
    int animIDGrounded;
    int animIDMotionSpeed;
    int animIDCrouch;
    int animIDJump;
    int animIDFreeFall;

    float airTime;
    bool jumpTriggered; // latches once per airborne period, reset on landing

    public void Awake()
    {
        SUtil.ReleaseAssert(head != null);
        SUtil.ReleaseAssert(playerText != null);
        // Captured before any crouch offset applies. Update writes y from these values each frame,
        // so the offset never accumulates.
        standVisualsLocalY = visuals.transform.localPosition.y;
        standPlayerTextLocalY = playerText.transform.localPosition.y;
        animIDForwardSpeed = Animator.StringToHash("ForwardSpeed");
        animIDLateralSpeed = Animator.StringToHash("LateralSpeed");
        animIDGrounded = Animator.StringToHash("Grounded");
        animIDMotionSpeed = Animator.StringToHash("MotionSpeed");
        animIDCrouch = Animator.StringToHash("Crouch");
        animIDJump = Animator.StringToHash("Jump");
        animIDFreeFall = Animator.StringToHash("FreeFall");
        animator = GetComponent<Animator>();
        headBone = animator.GetBoneTransform(HumanBodyBones.Head);
        // Starts grounded, matching targetGrounded's default, so the animator doesn't begin in a
        // falling state before the first update.
        animator.SetBool(animIDGrounded, true);
        animator.SetFloat(animIDMotionSpeed, 1f);
    }

    public void UpdatePlayerData(PlayerData playerData)
    {
        targetPosition = (Vector3)playerData.position;
        targetHeadRotation = Quaternion.Euler((Vector3)playerData.rotation);
        wantsCrouch = playerData.isCrouching;
        targetGrounded = playerData.isGrounded;
        // Set on every update, which also restores the name after a cutscene has cleared it.
        playerText.setText(playerData.getName());
        if (!hasTarget)
        {
            // First update: snap straight to the reported position instead of
            // smoothing in from the (0,0,0) the object is instantiated at.
            hasTarget = true;
            transform.position = targetPosition;
        }
    }

    // Animation event receivers; remote players don't need footstep/landing effects.
    void OnFootstep(AnimationEvent animationEvent) { }
    void OnFootStep(AnimationEvent animationEvent) { }
    void OnLand(AnimationEvent animationEvent) { }

    void Update()
    {
        // Hide the model and name tag while a camera pan cutscene is playing.
        if (PiperMain.p.game.cameraPanCutscene != null && PiperMain.p.game.cameraPanCutscene.isPlaying)
        {
            visuals.SetActive(false);
            playerText.setText("");
        }
        else
        {
            visuals.SetActive(true);
        }

        // At speed 4 a full crouch or stand takes 0.25 s. This runs before the hasTarget check, so
        // crouch eases even without data.
        crouchProgress = Mathf.MoveTowards(crouchProgress, wantsCrouch ? 1f : 0f, crouchTweenSpeed * Time.deltaTime);
        Vector3 visualsLocalPos = visuals.transform.localPosition;
        visualsLocalPos.y = standVisualsLocalY - crouchDropDistance * crouchProgress;
        visuals.transform.localPosition = visualsLocalPos;
        Vector3 playerTextLocalPos = playerText.transform.localPosition;
        playerTextLocalPos.y = standPlayerTextLocalY - crouchDropDistance * crouchProgress;
        playerText.transform.localPosition = playerTextLocalPos;
        // The visual drop is linear, while the animator value is eased at both ends.
        animator.SetFloat(animIDCrouch, Mathf.SmoothStep(0f, 1f, crouchProgress));

        float dt = Time.deltaTime;
        // A zero dt, such as while paused, would divide by zero below.
        if (!hasTarget || dt <= 0f) return;

        Vector3 from = transform.position;
        // Compares squared distances: the 10 m threshold becomes 100.
        bool shouldSnap = (targetPosition - from).sqrMagnitude > teleportDistance * teleportDistance;
        // Frame-rate independent smoothing: at 60 fps dt is about 0.0167, so 1 - e^-0.25 ≈ 22% of
        // the remaining gap is closed per frame.
        Vector3 newPosition = shouldSnap
            ? targetPosition
            : Vector3.Lerp(from, targetPosition, 1f - Mathf.Exp(-positionSmoothing * dt));

        // Vertical velocity this frame, used to detect jumps.
        float verticalSpeed = shouldSnap ? 0f : (newPosition.y - from.y) / dt;

        // A snap reports zero vertical speed, so teleporting upward never counts as a jump.
        if (targetGrounded)
        {
            airTime = 0f;
            jumpTriggered = false;
        }
        else
        {
            airTime += dt;
            // A jump needs more than 2 m/s upward within 0.3 s of leaving the ground. Walking off
            // a ledge never latches it.
            if (!jumpTriggered && airTime < jumpDetectWindow && verticalSpeed > jumpMinVerticalSpeed)
                jumpTriggered = true;
        }
        animator.SetBool(animIDGrounded, targetGrounded);
        animator.SetBool(animIDJump, jumpTriggered);
        // FreeFall starts only after more than 0.15 s airborne.
        animator.SetBool(animIDFreeFall, !targetGrounded && airTime > freeFallDelay);

        Vector3 displacement = newPosition - from;
        // Only horizontal movement drives the locomotion values.
        displacement.y = 0f;

        // Yaw-only, so the body doesn't pitch or roll.
        Quaternion flatTarget = Quaternion.Euler(0f, targetHeadRotation.eulerAngles.y, 0f);
        // At 540 degrees per second, a 180-degree turn takes 1/3 s.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, flatTarget, turnSpeed * dt);

        // Rotation is updated first, so the forward/right projection below uses the new facing.
        transform.position = newPosition;

        head.transform.rotation = targetHeadRotation;

        // Convert real movement into the normalized speed values the animator expects
        // (runSpeed m/s = 1.0), in this object's own forward/right basis.
        Vector3 actualVelocity = displacement / (dt * runSpeed);
        // Capped at 1 so a long frame jumps straight to the target without overshooting.
        float blend = Mathf.Min(dt * animSpeedChangeRate, 1f);
        float targetForward = Mathf.Clamp(Vector3.Dot(actualVelocity, transform.forward), -1f, 1f);
        float targetLateral = Mathf.Clamp(Vector3.Dot(actualVelocity, transform.right), -1f, 1f);
        animForwardSpeed = Mathf.Lerp(animForwardSpeed, targetForward, blend);
        animLateralSpeed = Mathf.Lerp(animLateralSpeed, targetLateral, blend);
        // Snaps tiny values to zero so the blend settles exactly at idle.
        if (Mathf.Abs(animForwardSpeed) < 0.01f) animForwardSpeed = 0f;
        if (Mathf.Abs(animLateralSpeed) < 0.01f) animLateralSpeed = 0f;
        animator.SetFloat(animIDForwardSpeed, animForwardSpeed);
        animator.SetFloat(animIDLateralSpeed, animLateralSpeed);
    }

    bool targetGrounded = true;

    /// <summary>
    /// Applies the clamped head pitch and yaw, relative to the body's facing, on top of the
    /// animated head bone.
    /// </summary>
    void LateUpdate()
    {
        if (!hasTarget) return;
        Vector3 eulers = targetHeadRotation.eulerAngles;
        // DeltaAngle maps 0..360 euler angles to -180..180, so a stored 350 is clamped as -10.
        float pitch = Mathf.Clamp(Mathf.DeltaAngle(0f, eulers.x), -maxHeadPitch, maxHeadPitch);
        float yaw = Mathf.Clamp(Mathf.DeltaAngle(transform.eulerAngles.y, eulers.y), -maxHeadYaw, maxHeadYaw);
        Quaternion bodyYaw = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
        // Wrapping with the body's yaw applies pitch about the body's right axis rather than world
        // X.
        Quaternion headOffset = bodyYaw * Quaternion.Euler(pitch, yaw, 0f) * Quaternion.Inverse(bodyYaw);
        // Runs in LateUpdate, after the animator has posed the head, so the offset adds to this
        // frame's animated pose.
        headBone.rotation = headOffset * headBone.rotation;
    }
}
