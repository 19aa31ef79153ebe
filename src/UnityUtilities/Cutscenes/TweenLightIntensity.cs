/*
 * Flashes a Light and lets it fade. Awake stores the light's intensity, zeroes it and starts a
 * reusable tween that drives progress from that intensity to zero over falloffTime. Update copies
 * progress into the light every frame, so the light also falls off once when it wakes.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;

public class TweenLightIntensity : MonoBehaviour {

    public float falloffTime = 0.50f;
    public Ease ease = Ease.OutQuad;
    private Light flasher;
    private Tween tween;
    private float startingIntensity;
    private float progress = 1.0f;
    private List<int> triggers;

    private void Awake() {
        triggers = new List<int>();
        flasher = GetComponent<Light>();
        startingIntensity = flasher.intensity;
        flasher.intensity = 0.0f;
        tween = DOTween.To(x => progress = x, startingIntensity, 0f, falloffTime);
        tween.SetEase(ease);
        tween.SetAutoKill(false);
        tween.Play();
    }

    public void Flash(int trigger) {
        // Each trigger id toggles, so the same id only replays the flash on every other call: the
        // first call flashes and records it, and the next call just clears it.
        if (triggers.Contains(trigger)) {
            triggers.Remove(trigger);
        } else {
            tween.Rewind();
            tween.PlayForward();
            triggers.Add(trigger);
        }
    }

    private void Update() {
        flasher.intensity = progress;
    }
}
