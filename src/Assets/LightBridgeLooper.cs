/*
 * Loops a ripple shader effect for as long as the object is enabled. Each cycle waits holdAtStart,
 * eases _Completeness from 0 to 1 over duration, waits holdAtEnd, then restarts; the defaults give
 * 0.5 + 3 + 1 = 4.5 s per cycle. Each step writes origin, radius and completeness through a
 * MaterialPropertyBlock on one material slot. Awake must create the renderer and block before
 * OnEnable uses them.
 */
using DG.Tweening;
using UnityEngine;

public class LightBridgeLooper : MonoBehaviour
{
    [SerializeField] float distance = 10f;
    [SerializeField] int materialIndex = 0;
    [SerializeField] float duration = 3f;
    [SerializeField] Ease ease = Ease.InOutSine;
    [SerializeField] float holdAtEnd = 1f;
    [SerializeField] float holdAtStart = 0.5f;

    static readonly int OriginId = Shader.PropertyToID("_Origin");
    static readonly int DistanceId = Shader.PropertyToID("_Distance");
    static readonly int CompletenessId = Shader.PropertyToID("_Completeness");

    Renderer _renderer;
    MaterialPropertyBlock _block;
    Tween _tween;

    void Awake()
    {
        _renderer = GetComponent<Renderer>();
        _block = new MaterialPropertyBlock();
    }

    void OnEnable()
    {
        // Sets the start state at once, so the first hold shows an unopened ripple.
        apply(0f);
        _tween = DOTween.Sequence()
            .AppendInterval(holdAtStart)
            .Append(DOVirtual.Float(0f, 1f, duration, apply).SetEase(ease))
            .AppendInterval(holdAtEnd)
            .SetLoops(-1, LoopType.Restart)
            .SetLink(gameObject);
    }

    void OnDisable()
    {
        // Kills the sequence on disable; the next OnEnable builds a fresh one from 0.
        _tween?.Kill();
        _tween = null;
    }

    void apply(float completeness)
    {
        // Reads the slot's current block first, so other properties already set on it are kept.
        _renderer.GetPropertyBlock(_block, materialIndex);
        _block.SetVector(OriginId, new Vector4(transform.position.x, transform.position.y, transform.position.z, 1f));
        _block.SetFloat(DistanceId, distance);
        _block.SetFloat(CompletenessId, completeness);
        _renderer.SetPropertyBlock(_block, materialIndex);
    }
}
