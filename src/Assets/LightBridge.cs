using UnityEngine;
using DG.Tweening;

/// <summary>
/// Placed on the bridge object; drives _Completeness from the LightBridgeController prop whose
/// stored bridge position matches this object's position. Starts closed until a controller is found.
///
/// Shader properties expected on the material on the Renderer's material at `materialIndex`:
///   _Origin       (Vector4: xyz = world position, w unused)
///   _Distance     (float: effect radius in world units)
///   _Completeness (float: 0..1, how far the open ripple has progressed)
/// </summary>
public class LightBridge : MonoBehaviour, IAfterWorldLoad
{
    [SerializeField] float distance = 10f;
    [SerializeField] int materialIndex = 0;
    [SerializeField] float duration = 3f;
    [SerializeField] Ease ease = Ease.InOutSine;
    [SerializeField] Collider[] walkColliders;

    static readonly int OriginId = Shader.PropertyToID("_Origin");
    static readonly int DistanceId = Shader.PropertyToID("_Distance");
    static readonly int CompletenessId = Shader.PropertyToID("_Completeness");

    Renderer _renderer;
    MaterialPropertyBlock _block;
    Tween _tween;

    PropHandle _controller;
    bool _acquired;
    bool _lastActive;

    void Awake() => init();

    void init()
    {
        // Whichever of Awake or AfterWorldLoad runs first creates the block; the later call does
        // nothing.
        if (_block != null) return; // already initialized
        _renderer = GetComponent<Renderer>();
        _block = new MaterialPropertyBlock();
        // The bridge starts closed, with walk colliders off, until a controller says otherwise.
        snap(false);
    }

    public unsafe void AfterWorldLoad(World world)
    {
        init();
        // Reset so that a scan which finds nothing leaves Update idle.
        _acquired = false;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.LightBridgeController) continue;
            // Match by placement position: the controller stores the position of the bridge it drives.
            if ((prop->data.lightBridgeController.bridgePos - transform.position).sqrMagnitude > 0.0001f) continue;
            _controller = prop->getHandleToSelf();
            _acquired = true;
            _lastActive = prop->data.lightBridgeController.active;
            // Snap rather than play, so loading into an active bridge shows it open without
            // replaying the ripple.
            snap(_lastActive);
            return;
        }
        // Nothing in the world references this bridge -- leave it as it is and log.
        Debug.LogWarning($"LightBridge on {name}: no LightBridgeController prop references this position.", this);
    }

    void Update()
    {
        if (!_acquired || PiperMain.p.game == null) return;
        var world = PiperMain.p.game.world;
        unsafe
        {
            var prop = world.tryGet(_controller);
            if (prop == null)
            {
                // Controller got removed mid-session; re-scan by position so we pick up the
                // right one if another copy remains.
                AfterWorldLoad(world);
                return;
            }
            bool active = prop->data.lightBridgeController.active;
            // Only a change in the controller's state triggers anything.
            if (active == _lastActive) return;
            _lastActive = active;
            if (active) play();
            else snap(false);
        }
    }

    void play()
    {
        _tween?.Kill();
        setColliders(true); // re-enable as the ripple begins
        apply(0f);
        // SetLink kills the tween if the bridge object is destroyed mid-ripple.
        _tween = DOVirtual.Float(0f, 1f, duration, apply).SetEase(ease).SetLink(gameObject);
    }

    void snap(bool complete)
    {
        _tween?.Kill();
        _tween = null;
        setColliders(complete);
        apply(complete ? 1f : 0f);
    }

    void setColliders(bool enabled)
    {
        if (walkColliders == null) return;
        foreach (var c in walkColliders) c.enabled = enabled;
    }

    void apply(float completeness)
    {
        // Reading the block first keeps any other properties already set for this material index.
        _renderer.GetPropertyBlock(_block, materialIndex);
        _block.SetVector(OriginId, new Vector4(transform.position.x, transform.position.y, transform.position.z, 1f));
        _block.SetFloat(DistanceId, distance);
        _block.SetFloat(CompletenessId, completeness);
        _renderer.SetPropertyBlock(_block, materialIndex);
    }
}
