/*
 * Moves a platform to its locked position when the prop's floating-platform record becomes locked,
 * and shows its control panel and target preview. resetVisualisation snaps everything to the
 * stored state. Update watches the locked flag through _lastLocked and animates only the change to
 * locked, using a DOTween move. The placement target provider stays disabled while the platform
 * travels and is re-enabled when the tween completes.
 */
using DG.Tweening;
using UnityEngine;

public class FloatingPlatformBehaviour : PropBehaviour
{
    public Transform platform;
    public PlacementTargetProvider platformTargetProvider;
    public GameObject targetObject;
    public GameObject controlPanel;
    public float _editorOnlyDuration = 3;
    public bool _editorOnlyStartsLocked;

    /// <summary>
    /// The locked flag as last seen, so Update reacts once per change instead of every frame.
    /// </summary>
    private bool _lastLocked;
    private Tween _tween;
    
    public FloatingPlatformBehaviour() : base(PropPrototypeId.FloatingPlatform)
    {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // Any running move is killed so it cannot override the snap below.
        _tween?.Kill();
        _tween = null;
        ref var extra = ref propHandle.p->data.floatingPlatform;
        
        targetObject.transform.position = extra.lockedPos;
        targetObject.SetActive(false);
        
        if (controlPanel != null)
        {
            controlPanel.SetActive(extra.panelActive);
            if (extra.panelActive)
            {
                controlPanel.transform.localPosition = extra.panelPos;
                controlPanel.transform.localEulerAngles = extra.panelRot;
            }
        }

        _lastLocked = extra.platformLocked;
        // Snaps with no animation: a locked platform sits at lockedPos and an unlocked one at the
        // prop's own position. Placement targets are offered only when locked.
        platform.position = extra.platformLocked ? extra.lockedPos : transform.position;
        platformTargetProvider.enabled = extra.platformLocked;
    }
    
    public override unsafe void Update()
    {
        ref var extra = ref propHandle.p->data.floatingPlatform;
        if (extra.platformLocked == _lastLocked)
        {
            return;
        }

        _lastLocked = extra.platformLocked;
        // Unlocking only records the new flag; the platform is not moved here.
        if (!extra.platformLocked)
        {
            return;
        }
        
        targetObject.SetActive(false);
        platformTargetProvider.enabled = false;
        _tween?.Kill();
        // A duration of 3 eases the platform over three seconds; SetLink ties the tween to the
        // platform object's lifetime.
        _tween = platform.DOMove(extra.lockedPos, extra.duration).SetEase(Ease.OutCubic)
            .SetLink(platform.gameObject).OnComplete(() =>
            {
                platformTargetProvider.enabled = true;
            });
    }

    public void ShowTargetPreview(bool show)
    {
        targetObject.SetActive(show);
    }

    /// <summary>
    /// Killing the tween keeps a pooled instance from moving on or re-enabling the target provider
    /// later.
    /// </summary>
    public override void PrepareForPool()
    {
        base.PrepareForPool();
        _tween?.Kill();
        _tween = null;
    }
}
