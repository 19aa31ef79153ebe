/*
 * Plays queued subtitle lines one at a time through fade-in, hold and fade-out phases. Each phase
 * advances only when the caller invokes Tick. The element just times the phases against
 * Time.unscaledTime, so a paused timescale does not stall it, and it leaves the look of each phase
 * to the visible USS class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SubtitleElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<SubtitleElement> { }

    private enum Phase { Idle, FadingIn, Holding, FadingOut }

    private const float FadeSeconds = 1f;
    private readonly Label label;
    private readonly Queue<(string text, float holdSeconds)> queue = new Queue<(string, float)>();
    private Phase phase = Phase.Idle;
    private float phaseEndTime;
    private float holdSeconds;

    public bool IsIdle => phase == Phase.Idle && queue.Count == 0;

    public SubtitleElement()
    {
        pickingMode = PickingMode.Ignore;
        label = new Label();
        label.AddToClassList("post-game-subtitle");
        Add(label);
    }

    public void Show(string text, float holdSeconds)
    {
        queue.Enqueue((text, holdSeconds));
    }

    public void Clear()
    {
        queue.Clear();
        // Lines still waiting are dropped. A line that is already fading out, or no line at all,
        // is left as it is.
        if (phase == Phase.FadingIn || phase == Phase.Holding)
            FadeOut(Time.unscaledTime);
    }

    /// <summary>
    /// Each call advances at most one phase, and each phase is timed from the call that starts it.
    /// For example, Show("x", 3) first ticked at t=10 fades in until 11, holds until about 14, and
    /// is idle again around 15.
    /// </summary>
    public void Tick()
    {
        float now = Time.unscaledTime;

        switch (phase)
        {
            case Phase.Idle:
                if (queue.Count == 0)
                    return;
                (string text, float hold) = queue.Dequeue();
                label.text = text;
                holdSeconds = hold;
                label.AddToClassList("visible");
                phase = Phase.FadingIn;
                phaseEndTime = now + FadeSeconds;
                break;

            case Phase.FadingIn:
                if (now >= phaseEndTime)
                {
                    phase = Phase.Holding;
                    phaseEndTime = now + holdSeconds;
                }
                break;

            case Phase.Holding:
                if (now >= phaseEndTime)
                    FadeOut(now);
                break;

            case Phase.FadingOut:
                if (now >= phaseEndTime)
                    phase = Phase.Idle;
                break;
        }
    }

    private void FadeOut(float now)
    {
        label.RemoveFromClassList("visible");
        phase = Phase.FadingOut;
        phaseEndTime = now + FadeSeconds;
    }
}
