using System;
using System.Collections.Generic;
using UnityEngine;

// The local player, on the object with its CharacterController (transform at the feet). Update walks, crouches (C) and
// jumps (Space) it, or flies it through everything in noclip (Space up, C down), and turns it with the mouse: yaw on
// the player, pitch and roll on characterCamera. Menus (SetMenuState) and the wake-up sequence lock the input.
// updateRaycast casts the crosshair ray that the interaction modes read. In pipe vision the body stays at fakePosition
// (realPosition, what the world sees) while the camera flies.
public class FirstPersonController : MonoBehaviour
{
    /// <summary>
    /// Class above: the local player, on the object with its CharacterController. Update walks,
    /// crouches and jumps it, or flies it in noclip. Yaw turns the player; pitch and roll turn
    /// characterCamera. In pipe vision the body stays at fakePosition while the camera flies.
    /// </summary>
    const int MaxRaycastHits = 64;
    const float MaxPitch = 89f;
    const float GroundStickSpeed = 2f; // m/s down while grounded, so walking down slopes keeps the ground

    public Camera characterCamera;
    public float walkSpeed = 9f;               // m/s (settings.moveSpeed)
    public float crouchSpeedFactor = 0.5f;
    public float mouseSensitivity = 2f;        // degrees per unit of mouse axis (settings.mouseSensitivity)
    public bool crouchToggleMode;              // C toggles instead of being held (settings.crouchToggleMode)
    public float jumpSpeed = 5f;
    public float standingHeight = 1.8f;
    public float crouchingHeight = 1.0f;
    public float eyeBelowTop = 0.15f;          // the camera's distance under the top of the capsule
    public float raycastDistance = 100f;

    public bool noclip;
    public bool mouselookActive = true;
    [NonSerialized] public Vector3? fakePosition;
    [NonSerialized] public RaycastHit[] raycastHits = new RaycastHit[MaxRaycastHits]; // nearest first
    [NonSerialized] public int raycastHitsCount;

    public bool isCrouching { get; private set; }
    public bool isGrounded { get; private set; }
    public bool IsWalking { get; private set; }
    public bool wakeUpInputLockActive { get; private set; }
    public float currentRollAngle { get; private set; }
    public Vector3 realPosition => fakePosition ?? transform.position;

    static readonly Comparer<RaycastHit> nearestFirst = Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));

    CharacterController controller;
    float yaw;
    float pitch;
    float verticalSpeed;
    bool menuOpen;
    bool inEndSequence;

    void Awake()
    {
        controller = GetComponent<CharacterController>();
        yaw = transform.eulerAngles.y;
        setCrouching(false);
    }

    // From PiperGame.Start: the settings, the level's spawn point, and (in game) the wake-up that starts it.
    public void Setup()
    {
        ApplySettings(PiperMain.p.settings);
        RespawnTransform spawn = FindFirstObjectByType<RespawnTransform>();
        if (spawn != null)
        {
            teleport(spawn.transform.position, spawn.transform.eulerAngles);
        }
        SetMenuState(false);
        if (!PiperMain.p.game.mainMenuMode)
        {
            playWakeUp(true, null);
        }
    }

    public void ApplySettings(Settings settings)
    {
        walkSpeed = settings.moveSpeed;
        mouseSensitivity = settings.mouseSensitivity;
        crouchToggleMode = settings.crouchToggleMode;
        characterCamera.fieldOfView = settings.fieldOfView;
    }

    // A menu takes the cursor and stops looking and moving.
    public void SetMenuState(bool open)
    {
        menuOpen = open;
        Cursor.lockState = open ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = open;
    }

    void Update()
    {
        if (inEndSequence)
        {
            return; // the cryopod moves the camera
        }
        bool inputLocked = menuOpen || wakeUpInputLockActive;
        if (mouselookActive && !inputLocked)
        {
            yaw += Input.GetAxis("Mouse X") * mouseSensitivity;
            // Clamped to ±89° so the view can tip to almost straight up or down but never past
            // vertical and over onto its back.
            pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * mouseSensitivity, -MaxPitch, MaxPitch);
        }
        // Runs even while input is locked, so angles set by teleport are applied on the same
        // frame.
        applyRotation();

        Vector3 input = Vector3.zero;
        if (!inputLocked)
        {
            input = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
            // Only longer input is normalized, so a diagonal (1, 1) moves at 1 and not 1.41, while
            // light analog input keeps its smaller length.
            if (input.sqrMagnitude > 1f) input.Normalize();
        }
        IsWalking = input.sqrMagnitude > 0f;

        if (noclip)
        {
            // Space gives +1 and C gives -1; holding both gives 0.
            float rise = inputLocked ? 0f : (Input.GetKey(KeyCode.Space) ? 1f : 0f) - (Input.GetKey(KeyCode.C) ? 1f : 0f);
            // Sets the transform directly and skips the controller, so nothing collides. It
            // follows the camera's pitch too, at walkSpeed in every direction.
            transform.position += (characterCamera.transform.rotation * input + Vector3.up * rise) * (walkSpeed * Time.deltaTime);
            verticalSpeed = 0f;
            isGrounded = false;
            return;
        }

        if (!inputLocked)
        {
            // In toggle mode the XOR flips the state only on the frame C goes down. Otherwise the
            // player crouches while C is held.
            bool crouch = crouchToggleMode ? isCrouching != Input.GetKeyDown(KeyCode.C) : Input.GetKey(KeyCode.C);
            if (crouch != isCrouching) setCrouching(crouch);
        }

        // Only yaw turns the input, so looking up or down never slows walking. Crouched: 9 × 0.5 =
        // 4.5 m/s.
        Vector3 move = Quaternion.Euler(0f, yaw, 0f) * input * (walkSpeed * (isCrouching ? crouchSpeedFactor : 1f));
        if (controller.isGrounded)
        {
            // Reset on every grounded frame, so falling speed never builds up while standing.
            verticalSpeed = -GroundStickSpeed;
            if (!inputLocked && !isCrouching && Input.GetKeyDown(KeyCode.Space)) verticalSpeed = jumpSpeed;
        }
        // Gravity applies on the jump frame too. With 5 m/s, gravity -9.81 and dt 0.02, the speed
        // becomes 4.80.
        verticalSpeed += Physics.gravity.y * Time.deltaTime;
        CollisionFlags flags = controller.Move((move + Vector3.up * verticalSpeed) * Time.deltaTime);
        // Striking a ceiling ends the rise, so the player doesn't hang under it until gravity
        // wins.
        if ((flags & CollisionFlags.Above) != 0 && verticalSpeed > 0f) verticalSpeed = 0f;
        isGrounded = controller.isGrounded;
    }

    void setCrouching(bool crouch)
    {
        isCrouching = crouch;
        float height = crouch ? crouchingHeight : standingHeight;
        controller.height = height;
        // Half the height keeps the capsule's bottom at the transform, the feet. Crouched: 1.0 →
        // 0.5.
        controller.center = new Vector3(0f, height * 0.5f, 0f);
        // Eye height is 1.8 − 0.15 = 1.65 standing and 0.85 crouched.
        characterCamera.transform.localPosition = new Vector3(0f, height - eyeBelowTop, 0f);
    }

    void applyRotation()
    {
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        characterCamera.transform.localRotation = Quaternion.Euler(pitch, 0f, currentRollAngle);
    }

    // What the crosshair looks at: every hit along the camera's view, nearest first, without the player's own colliders.
    public void updateRaycast()
    {
        Transform cam = characterCamera.transform;
        int count = Physics.RaycastNonAlloc(new Ray(cam.position, cam.forward), raycastHits, raycastDistance);
        // The hits come back unordered, so only the first count entries are sorted.
        Array.Sort(raycastHits, 0, count, nearestFirst);
        raycastHitsCount = 0;
        for (int i = 0; i < count; i++)
        {
            // Compacts in place. The write index never passes i, so no unread hit is overwritten.
            // Hits beyond the 64 slots are lost.
            if (!raycastHits[i].transform.IsChildOf(transform)) raycastHits[raycastHitsCount++] = raycastHits[i];
        }
    }

    // Puts the player (its feet) at position; cameraEuler, if given, is the camera's world rotation (pitch, yaw, roll).
    public void teleport(Vector3 position, Vector3? cameraEuler = null)
    {
        PiperMain.p?.sessionActivity?.OnPlayerJump(transform.position); // the jump is no travel (no PiperMain: a lone player)
        transform.position = position;
        // Pushes the new position to physics now, so the controller's next Move starts from it and
        // not from the old place.
        Physics.SyncTransforms();
        verticalSpeed = 0f;
        if (cameraEuler is Vector3 euler)
        {
            // Euler angles come as 0..360. This maps 350 to -10, into the ±89 range Update clamps
            // to.
            pitch = Mathf.DeltaAngle(0f, euler.x);
            yaw = euler.y;
            currentRollAngle = euler.z;
        }
        applyRotation();
    }

    // Where the world puts the player (a loaded save, a respawn): in pipe vision, the body goes there too.
    public void setPosition(Vec3f position, Vec3f rotation)
    {
        teleport(position, rotation);
        // The body follows only in pipe vision. Otherwise fakePosition stays null.
        if (fakePosition.HasValue) fakePosition = position;
    }

    // Back to the body, leaving pipe vision.
    public void returnToFakePosition()
    {
        if (fakePosition is Vector3 position) transform.position = position;
        fakePosition = null;
        // Clears speed built up by the flying camera, so the body doesn't fall with it.
        verticalSpeed = 0f;
    }

    // Killed (a KillZone): wakes up at the level's respawn point, a human wasted.
    public void Respawn()
    {
        // The spawn's position and rotation are read when the eyes have closed, not at this call.
        Transform spawn = FindFirstObjectByType<RespawnTransform>().transform;
        respawnWithWakeupEffect(() => PiperMain.p.game.inputActionManager.add(new RespawnData {
            respawnPosition = spawn.position,
            respawnRotation = spawn.rotation.eulerAngles,
            wasted = true
        }));
    }

    // Eyes close, onEyesClosed runs (the move, if any), then they open once the player wakes up. Ignored while one runs.
    public void respawnWithWakeupEffect(Action onEyesClosed = null)
    {
        playWakeUp(false, onEyesClosed);
    }

    // Input stays locked and the gameplay HUD hidden behind the "Wake Up" prompt until the player confirms
    // (TeleportEffectsDirector waits for Space or a left click once the network is ready). startClosed: the game's start.
    void playWakeUp(bool startClosed, Action onEyesClosed)
    {
        TeleportEffectsDirector effects = FindFirstObjectByType<TeleportEffectsDirector>();
        Action onClosed = () => {
            onEyesClosed?.Invoke();
            PiperMain.p.game.hud.SetGameplayHudVisible(false);
            PiperMain.p.game.hud.ShowWakeUpPrompt();
        };
        Action onInputReturned = () => {
            wakeUpInputLockActive = false;
            PiperMain.p.game.hud.HideWakeUpPrompt();
            PiperMain.p.game.hud.SetGameplayHudVisible(true);
        };
        bool started = startClosed
            ? effects.PlayRespawnSequenceFromOpen(onClosed, onInputReturned)
            : effects.PlayRespawnSequence(onClosed, onInputReturned);
        // If no sequence started, the lock stays as it was.
        if (started) wakeUpInputLockActive = true;
    }

    // Into the cryopod: the player stops moving and looking, and the HUD goes.
    public void EnterEndSequence()
    {
        inEndSequence = true;
        IsWalking = false;
        PiperMain.p.game.hud.setHudVisible(false);
    }
}
