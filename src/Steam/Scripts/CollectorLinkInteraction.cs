using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

/// <summary>
/// Links the collector in `collector` to a scrubber chosen by aiming near it. Leaves the mode when
/// the collector is gone or on right click.
/// </summary>
public class CollectorLinkInteraction : InteractionMode {
    public override ResearchId requiredResearch { get { return ResearchId.Base; } }
    [NonSerialized]
    public PropHandle collector;
    // Mesh used for the ring marker around the targeted scrubber.
    public Mesh targetRingMesh;
    // Link lines and ring/sphere markers, rebuilt every frame (see LinkLineSet).
    private LinkLineSet _lines;

    // Per-candidate state, recomputed each frame by GatherCandidates()
    private readonly List<Candidate> _candidates = new List<Candidate>();

    private enum ScrubberState { Linkable, CurrentLink, Taken, Blocked }

    private struct Candidate {
        public PropHandle handle;
        public Vector3 target;
        public ScrubberState state;
        /// <summary>
        /// Kept apart from state because a Blocked or CurrentLink scrubber can also be linked
        /// elsewhere. FindHovered filters on this flag.
        /// </summary>
        public bool linkedElsewhere;
    }

    private static readonly Color VisibleColor = Color.yellow;
    private static readonly Color CurrentLinkColor = Color.cyan;
    private static readonly Color TakenColor = new Color(0.6f, 0.6f, 0.6f, 0.35f);
    private static readonly Color TargetedColor = Color.green;
    private static readonly Color BlockedColor = new Color(1f, 0.25f, 0.2f);
    private const float FadedAlpha = 0.4f;
    private const float LinePixels = 2f;        // normal link/marker line width
    private const float TargetedLinePixels = 6f; // highlighted (targeted-link) width
    private const float RingWorldDiameter = 2f; // scrub radius +1m of margin, around the scrubber
    private const float RingMinPixels = 48f;    // so the ring stays visible at a distance
    private const float RingPulseSpeed = 6f; // how fast the ring pulses
    private const float RingPulseAmount = 0.15f; // how much the ring swells/shrinks
    private const float TargetMaxAngle = 12f;    // angular selection radius around the crosshair
    /// <summary>
    /// A blocked target may be picked only when it sits close to the view ray. The allowed offset
    /// is max(1.5, along × 0.02): 1.5 at 30 m ahead, 2 at 100 m.
    /// </summary>
    private const float BlockedAngleTolerance = 0.02f;
    private const float BlockedMinTolerance = 1.5f;

    public override string GetUIID() {
        return "link-collector-mode";
    }

    public override string GetEnglishName() {
        return "Link Mode";
    }
    private void Awake() {
        _interactDistance = Constants.collectorLinkModeRange;
    }

    public override void ActivateMode() {
        base.ActivateMode();
        Debug.Assert(targetRingMesh != null, "CollectorLinkInteraction needs targetRingMesh", this);
        // Built once and kept across activations. Deactivation only clears it.
        if (_lines == null) _lines = new LinkLineSet(transform, 0.08f, targetRingMesh);

    }

    public override void DeactivateMode() {
        // Null-conditional because deactivation can run before any activation has built the set.
        _lines?.Clear();
        collector = PropHandle.Null;
        base.DeactivateMode();
    }

    public override bool TryOverrideTooltips(out List<VisualElement> tooltips) {
        tooltips = new List<VisualElement>();
        return true;
    }

    public override unsafe bool ModeUpdate() {
        base.ModeUpdate();
        gameHud.ChangeLeftClickPrompt("", true, "");
        gameHud.ChangeRightClickPrompt("Cancel", true, "");
        World world = PiperMain.p.game.world;

        // Null when the handle no longer resolves, which ends the mode below.
        Prop* collectorProp = world.tryGet(collector);
        if (collectorProp == null || InputFixed.GetMouseButtonDown(1)) {
            // Collector was destroyed mid-mode, or player right-clicked to cancel
            FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            return false;
        }

        bool holdingShift = Input.GetKey(KeyCode.LeftShift);
        Vector3 linkPoint = ReactorLinks.collectorLinkPoint(collectorProp);

        GatherCandidates(world, collectorProp, linkPoint);
        // Scrubbers linked elsewhere can be targeted only while shift is held.
        int hovered = FindHovered(holdingShift);

        // Normal link lines are fixed-width; only the targeted link
        // pops thicker.
        _lines.Begin();

        // While anything is targeted, every other line is faded to 40 % alpha.
        float baseAlpha = hovered >= 0 ? FadedAlpha : 1f;

        for (int i = 0; i < _candidates.Count; i++) {
            Candidate c = _candidates[i];

            if (i == hovered) {
                // Targeted one always shows no matter what, and it's the ONLY
                // thing drawn at full strength while anything is targeted.
                DrawTargeted(linkPoint, c);
            } else {
                // Non-targeted Blocked scrubbers draw nothing. Taken ones draw only with shift, in
                // their own fixed colour, unfaded.
                switch (c.state) {
                    case ScrubberState.Linkable:
                        _lines.Line(linkPoint, c.target, WithAlpha(VisibleColor, baseAlpha), LinePixels);
                        break;
                    case ScrubberState.CurrentLink:
                        _lines.Line(linkPoint, c.target, WithAlpha(CurrentLinkColor, baseAlpha), LinePixels);
                        break;
                    case ScrubberState.Taken:
                        if (holdingShift) _lines.Line(linkPoint, c.target, TakenColor, LinePixels);
                        break;
                }
            }
        }
        _lines.End();



        if (hovered < 0) {
            gameHud.ChangeLeftClickPrompt("Link", false, "Aim at a Scrubber");
            return false;
        }

        Candidate chosen = _candidates[hovered];
        bool technicallyPossible = chosen.state != ScrubberState.Blocked;
        gameHud.ChangeLeftClickPrompt("Link", technicallyPossible, technicallyPossible ? "" : "Scrubber can't be seen from here");
        gameHud.SetCrosshairStyle(technicallyPossible ? CrosshairStyle.Detailed : CrosshairStyle.Default);
        // Fetched again so the click acts only while the scrubber still resolves.
        Prop* linkedScrubber = world.tryGet(chosen.handle);
        if (technicallyPossible && linkedScrubber != null && InputFixed.GetMouseButtonDown(0)) {
            // The link is queued as an input action. The mode then returns to mode 0 and reports
            // true.
            PiperMain.p.game.inputActionManager.add(new LinkCollectorData {
                    collector = new PropNetworkIdentifier(collectorProp),
                    scrubber = new PropNetworkIdentifier(linkedScrubber),
                });
            FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            return true;
        }

        return false;
    }

    private unsafe void GatherCandidates(World world, Prop* collectorProp, Vector3 linkPoint) {
        _candidates.Clear();

        // Scrubbers are matched to links by exact position, not by handle.
        HashSet<Vec3f> linkedElsewhere = ReactorLinks.linkedScrubberPositions(world, collectorProp);
        bool selfLinked = collectorProp->data.slotCrafter.scrubberLinked;
        Vec3f selfTarget = collectorProp->data.slotCrafter.linkedScrubberPos;

        foreach (PropHandle handle in ReactorLinks.allScrubbers(world)) {
            Prop* scrubProp = world.tryGet(handle);
            if (scrubProp == null) continue;

            Vec3f scrubPosition = scrubProp->position;
            Vector3 target = ReactorLinks.scrubberTargetPoint(scrubProp);

            bool taken = linkedElsewhere.Contains(scrubPosition);
            ScrubberState state;
            // Visibility is tested first, so an occluded current link shows as Blocked.
            if (!ReactorLinks.canSee(linkPoint, target)) {
                state = ScrubberState.Blocked;
            } else if (selfLinked && selfTarget == scrubPosition) {
                state = ScrubberState.CurrentLink;
            } else if (taken) {
                state = ScrubberState.Taken;
            } else {
                state = ScrubberState.Linkable;
            }
            _candidates.Add(new Candidate { handle = handle, target = target, state = state, linkedElsewhere = taken });
        }
    }

    /// <summary>
    /// The candidate closest to the crosshair, within TargetMaxAngle of it and
    /// unobstructed from the camera.
    /// Returns the candidate index, or -1 for none.
    /// </summary>
    private int FindHovered(bool includeTaken) {
        Camera cam = Camera.main;
        Vector3 eye = cam.transform.position;
        Vector3 forward = cam.transform.forward;

        int best = -1;
        float bestAngle = float.MaxValue;
        for (int i = 0; i < _candidates.Count; i++) {
            Candidate c = _candidates[i];
            if (c.linkedElsewhere && !includeTaken) continue;
            Vector3 toTarget = c.target - eye;
            if (toTarget.magnitude > interactDistance) continue;
            float angle = Vector3.Angle(forward, toTarget);
            // Strict comparison keeps the earlier candidate on equal angles.
            if (angle > TargetMaxAngle || angle >= bestAngle) continue;

            // Trying to target "over" it/through it should leave the link down
            if (c.state == ScrubberState.Blocked) {
                // along < 0 means the target is behind the camera.
                float along = Vector3.Dot(toTarget, forward);
                float lateralDistance = (toTarget - forward * along).magnitude;
                if (along < 0 || lateralDistance
                    > Mathf.Max(BlockedMinTolerance, along * BlockedAngleTolerance)) continue;
            }

            // Applies to every state: a target the camera can't see is never hovered.
            if (!ReactorLinks.canSee(eye, c.target)) continue; // fully eye-occluded
            best = i;
            bestAngle = angle;
        }
        return best;
    }



    /// <summary>
    /// Draw the targeted scrubber: a pulsing ring, plus a thick link line when it
    /// can be linked, or the blocking points along both sightlines when it can't.
    /// </summary>
    private void DrawTargeted(Vector3 linkPoint, Candidate c) {
        // Scales the ring between 0.85 and 1.15 of its size.
        float pulse = 1f + RingPulseAmount * Mathf.Sin(Time.time * RingPulseSpeed);

        if (c.state != ScrubberState.Blocked) {
            // The targeted-link line is the ONLY thing drawn wider than normal.
            _lines.Line(linkPoint, c.target, TargetedColor, TargetedLinePixels);
            _lines.Ring(c.target, TargetedColor, RingWorldDiameter * pulse, RingMinPixels * pulse);
            return;
        }

        _lines.Ring(c.target, BlockedColor, RingWorldDiameter * pulse, RingMinPixels * pulse);

        // Target → collector, up to the first block
        if (ReactorLinks.firstBlock(c.target, linkPoint, out Vector3 coreToBlock)) {
            _lines.Line(c.target, coreToBlock, BlockedColor, LinePixels);
            _lines.Sphere(coreToBlock, BlockedColor, FadedAlpha);
        }

        // Collector → target, up to the first block
        if (ReactorLinks.firstBlock(linkPoint, c.target, out Vector3 chestToBlock)) {
            _lines.Line(linkPoint, chestToBlock, BlockedColor, LinePixels);
            _lines.Sphere(chestToBlock, BlockedColor, FadedAlpha);
        }
    }

    /// <summary>
    /// Multiplies the existing alpha: yellow at 1 with FadedAlpha gives 0.4.
    /// </summary>
    private static Color WithAlpha(Color color, float alpha) => new Color(color.r, color.g, color.b, color.a * alpha);
}
