using System;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

/// <summary>
/// Settings for the CutsceneBuilder that play creates when a cutscene has them; both values go
/// straight to its constructor.
/// </summary>
public class RebuildConfig
{
    public int stepsToSkipAtStart = 0;
    public float stepSeconds;
}

/// <summary>
/// One scripted flight: its keyframes, default speed, optional roll, optional rebuild settings and
/// a hook run on every start.
/// </summary>
public class Cutscene
{
    public String name;
    public String saveName;
    public RebuildConfig rebuildConfig = null;
    /// <summary>
    /// Keyframes in play order; play and requestStart read index 0, so each cutscene needs at least
    /// one. Rot values are Euler angles in degrees.
    /// </summary>
    public CutScenePosition[] positions;
    /// <summary>
    /// Default speed in metres per second, used for any segment where neither its start knot nor an
    /// earlier knot sets a nonzero speedMPerSec.
    /// </summary>
    public float speedMPerSec;
    /// <summary>
    /// Degrees per second added to the player's current roll each frame; zero keeps the roll from
    /// the blended keyframe rotations.
    /// </summary>
    public float rollCameraSpeed = 0.0f;
    /// <summary>
    /// Invoked at the start of every play, including replays, before the spline is built.
    /// </summary>
    public Action onStart = null;
}

    
public class CameraPanCutscene
{
    /// <summary>
    /// Catalogue addressed by index from requestStart, so reordering entries changes which cutscene
    /// an index plays.
    /// </summary>
    public Cutscene[] cutscenes = 
    {
        new Cutscene
        {
            name = "substrate room circle",
            speedMPerSec = 7.0f,
            saveName = "cutscenesave-03.bin",
            positions = new[]
            {
                new CutScenePosition
                {
                    pos = new Vector3(-87.19012f, 3.70313f, 89.97437f), rot = new Vector3(11.23415f, 300.4186f, 0)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-92.91892f, 2.020526f, 95.47055f), rot = new Vector3(5.403419f, 280.1098f, -2.143961E-07f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-98.6602f, 1.578554f, 98.31075f), rot = new Vector3(1.783509f, 264.2755f, 1.067734E-07f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-110.0885f, 1.061888f, 96.39123f), rot = new Vector3(2.868149f, 234.1555f, 2.137111E-07f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-116.2638f, 0.6598988f, 90.74925f), rot = new Vector3(0.8055422f, 215.729f, 2.668306E-08f)
                },
            }
        },
        
        new Cutscene
        {
            name = "intense corridor",
            speedMPerSec = 7.0f,
            saveName = "cutscenesave-03.bin",
            
            rollCameraSpeed = 15.0f,
            positions = new[]
            {
                new CutScenePosition
                {
                    // A straight two-knot run whose roll comes from rollCameraSpeed rather than
                    // from the keyframes.
                    pos = new Vector3 (-147.1685f, 15.45877f, 57.99646f), rot = new Vector3(0.0f, 90.0f, 0.0f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-75f, 15.45877f, 57.99646f), rot = new Vector3(0.0f, 90.0f, 0.0f)
                },
            }
        },
        new Cutscene
        {
            name = "intense corridor 2",
            speedMPerSec = 7.0f,
            saveName = "cutscenesave-03.bin",
            positions = new[]
            {
                // start
                new CutScenePosition
                {
                    pos = new Vector3(-147.1685f, 15.45877f, 57.99646f), rot = new Vector3(0.0f, 90.0f, 0.0f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-90f, 15.45877f, 57.99646f), rot = new Vector3(0.0f, 90.0f, 0.0f)
                },
                
                new CutScenePosition
                {
                    pos = new Vector3(-82.57028f, 15.7163f, 58.99446f), rot = new Vector3(1.100014f, 2.399993f, 11.04092f), 
                }, 
                new CutScenePosition
                {
                    pos = new Vector3(-82.78687f, 15.44548f, 69.33411f), rot = new Vector3(1.500008f, 358.8f, 1.982231f)
                }, 
            }
        },
        
        
        new Cutscene()
        {
            name = "near cold room",
            speedMPerSec = 0.4f,
            saveName = "cutscenesave-03.bin",
            rebuildConfig = new RebuildConfig()
                {stepSeconds = 0.150f, stepsToSkipAtStart = 40},
            positions = new[]
            {
                // start
                new CutScenePosition
                {
                    pos = new Vector3
                    (
                    -9.612724f,
                    2.910837f,
                    23.20535f
                    ), rot = new Vector3(22.49803f, 22.99312f, 0)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-11.27852f, 4.677071f, 19.27965f), rot = new Vector3(22.49803f, 22.99312f, 0)
                },
            }
        },
        
        new Cutscene()
        {
            name = "fly to substrate room",
            saveName = "cutscenesave-03.bin",
            speedMPerSec = 3,

            positions = new[]
            {
                // start
                new CutScenePosition
                {
                    pos = new Vector3(-47.42822f, 6.315148f, 108.1662f), rot = new Vector3(15.45791f, 198.2733f, 0)
                },

                new CutScenePosition
                {
                    pos = new Vector3(-49.28346f, 5.0221f, 102.6767f), rot = new Vector3(8.257942f, 201.3734f, 347.6082f)
                },

                new CutScenePosition
                {
                    pos = new Vector3(-50.28362f, 4.637885f, 100.1233f), rot = new Vector3(17.85794f, 262.9734f, 347.6082f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-54.77203f, 2.651118f, 99.59785f), rot = new Vector3(22.85792f, 252.4734f, 5.955635f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-57.49232f, 1.681472f, 98.34886f), rot = new Vector3(12.26061f, 213.4872f, 16.7313f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-62.39773f, 0.677907f, 90.08299f), rot = new Vector3(5.960609f, 210.6872f, 6.769577f), speedMPerSec = 5
                },
                new CutScenePosition
                {
                    pos = new Vector3(-66.30354f, 0.3351173f, 82.73388f), rot = new Vector3(356.5606f, 241.0871f, 339.4667f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-74.37149f, 1.312446f, 81.34017f), rot = new Vector3(1.36058f, 268.9871f, 339.4667f)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-80.42897f, 1.232105f, 81.15021f), rot = new Vector3(1.660576f, 269.5871f, 0), speedMPerSec = 1
                },
                new CutScenePosition
                {
                    pos = new Vector3(-92.68446f, 0.8768034f, 81.06188f), rot = new Vector3(1.660576f, 269.5871f, 0)
                },
            },
            onStart = () =>
            {
                // Rotates the Crystal child of the first SubstrateMakerBehaviour found by 90
                // degrees about its local up axis; because onStart runs on every play, each replay
                // adds another 90 degrees.
                GameObject.FindObjectsByType<SubstrateMakerBehaviour>(FindObjectsSortMode.None)[0]
                    .transform.Find("Crystal")
                    .Rotate(Vector3.up, 90f);
            }
        },
        new Cutscene()
        {
            name = "LogoZoom",
            speedMPerSec = 0.2f,
            positions = new[]
            {
                new CutScenePosition
                {
                    // The 10 second hold on the second knot keeps the camera at the end point
                    // before update lets the cutscene stop.
                    pos = new Vector3(-183.8f, -0.5070972f, 229.654f), rot = new Vector3(0f, 180f, 0)
                },
                new CutScenePosition
                {
                    pos = new Vector3(-183.8f, -0.5070972f, 226.0401f), rot = new Vector3(0f, 180f, 0), holdSeconds = 10.0f
                },
            }
        }
    };
    
    private Cutscene cutscene;
    /// <summary>
    /// Only set while playing a cutscene that has a rebuildConfig; stop clears it.
    /// </summary>
    private CutsceneBuilder builder;
    /// <summary>
    /// Normalized spline position from 0 at the first knot to 1 at the last; update stops only when
    /// it equals exactly 1 and no hold remains.
    /// </summary>
    private float t = 0;
    /// <summary>
    /// Seconds the camera still stays frozen at the knot it reached.
    /// </summary>
    private float holdRemaining = 0;
    private Spline spline = null;
    /// <summary>
    /// Index of the next knot whose hold has not been checked yet, so each knot's hold fires once
    /// per play; play handles knot 0's hold itself.
    /// </summary>
    private int nextKnot = 1;
    private int keyframeJump = -1;

    /// <summary>
    /// We do not start the cutscene instantly when requested, but wait some time to make sure parachains are refreshed properly.
    /// </summary>
    private int requestedCutsceneIndex = -1;
    private int fixedUpdatesSinceRequested = 0;
    /// <summary>
    /// fixedUpdate calls to wait after requestStart; the start happens on the 601st call, about 12
    /// seconds at a 0.02 second fixed step.
    /// </summary>
    const int START_DELAY_FIXED_UPDATES = 600; 

    /// <summary>
    /// Playback state is defined by the spline existing, which stop clears.
    /// </summary>
    public bool isPlaying => spline != null;


    /// <summary>
    /// Only schedules the cutscene: it teleports the player to the first keyframe with noclip on
    /// and turns off screen effects now, while fixedUpdate or the U key does the actual start
    /// later. Calling it again restarts the wait.
    /// </summary>
    public void requestStart(int cutsceneIndexToUse)
    {
        requestedCutsceneIndex = cutsceneIndexToUse;
        fixedUpdatesSinceRequested = 0;
        CutScenePosition firstPosition = cutscenes[cutsceneIndexToUse].positions[0];

        PiperMain.p.game.playerObject.noclip = true;
        PiperMain.p.game.playerObject.teleport(firstPosition.pos, firstPosition.rot);
        GameObject.FindObjectsByType<ScreenEffectsController>(FindObjectsSortMode.None)[0].TurnOffAllEffects();
    }

    private void start(int cutsceneIndexToUse)
    {
        
        play(cutsceneIndexToUse);
    }
    
    /// <summary>
    /// A negative index replays the previously chosen cutscene. Order matters: onStart runs first,
    /// then the builder and player state are set, and only then are the spline, t, the first hold
    /// and nextKnot reset before the teleport to knot 0.
    /// </summary>
    private void play(int sceneIndex = -1)
    {
        if (sceneIndex >= 0)
        {
            cutscene = cutscenes[sceneIndex];
        }
        cutscene.onStart?.Invoke();

        if (cutscene.rebuildConfig != null)
        {
            builder = new CutsceneBuilder(cutscene.rebuildConfig.stepSeconds, cutscene.rebuildConfig.stepsToSkipAtStart);
        }

        // Held at 0 for the duration of playback; stop puts NaN back.
        InteractionMode.interactDistanceGlobalOverride = 0;
        GameObject.FindObjectOfType<GameHud>().setHudVisible(false);
        PiperMain.p.game.playerObject.mouselookActive = false;
        PiperMain.p.game.playerObject.noclip = true;

        // The spline takes positions only; getRot blends the rotations from the same keyframes.
        float3[] points = new float3[cutscene.positions.Length];
        for (int i = 0; i < cutscene.positions.Length; i++)
        {
            points[i] = cutscene.positions[i].pos;
        }
        
        // One knot per keyframe, so curve i runs from keyframe i to keyframe i + 1.
        spline = new Spline(points);
        t = 0;
        holdRemaining = cutscene.positions[0].holdSeconds;
        nextKnot = 1;
        PiperMain.p.game.playerObject.teleport(cutscene.positions[0].pos, cutscene.positions[0].rot);
    }

    /// <summary>
    /// Logs which curve t had reached, which helps when aborting with U while tuning keyframes. It
    /// reads spline before clearing it, and clearing it makes isPlaying false.
    /// </summary>
    public void stop()
    {
        int knotIndex = SplineUtility.SplineToCurveT(spline, t, out _);
        Debug.Log($"cutscene stopped at segment {knotIndex}");
        spline = null;
        PiperMain.p.game.playerObject.mouselookActive = true;
        GameObject.FindObjectOfType<GameHud>().setHudVisible(true);
        InteractionMode.interactDistanceGlobalOverride = float.NaN;
        this.builder = null;
    }

    /// <summary>
    /// Blends keyframe rotations with a cubic Hermite curve in rotation-vector space relative to
    /// the segment's start knot. Each neighbouring rotation is expressed as axis times angle in
    /// degrees as seen from knot p1, so p1 itself is the zero vector. The curve runs from zero at
    /// the segment start to p2 at its end, and the result is turned back into a rotation and
    /// applied on top of p1.
    /// </summary>
    private Quaternion getRot(float t)
    {
        int knotIndex = SplineUtility.SplineToCurveT(spline, t, out float segmentT);
        
        Quaternion p1 = knotRotation(knotIndex);
        Quaternion p1Inverse = Quaternion.Inverse(p1);
        // knotRotation clamps its index. On the first segment p0 is therefore the identity, a zero
        // vector, and on the last segment p3 equals p2; through monotoneTangent, both give a zero
        // tangent at that end.
        Vector3 p0 = rotationToVector(p1Inverse * knotRotation(knotIndex - 1));
        Vector3 p2 = rotationToVector(p1Inverse * knotRotation(knotIndex + 1));
        Vector3 p3 = rotationToVector(p1Inverse * knotRotation(knotIndex + 2));
        
        // Tangent at the segment start, from the incoming step (zero minus p0) and the outgoing
        // step (p2 minus zero).
        Vector3 m0before = -p0;
        Vector3 m0after = p2;
        
        // Tangent at the segment end, from the incoming step p2 and the outgoing step p3 minus p2.
        Vector3 m1before = p2;
        Vector3 m1after = p3 - p2;

        Vector3 m0 = monotoneTangent(m0before, m0after);
        Vector3 m1 = monotoneTangent(m1before, m1after);

        float t_hs = segmentT;
        float T = t_hs;
        float P1 = T * T;
        float P2 = P1 * T;
        // Cubic Hermite weights for the segment-local T, covering the start tangent, the end point
        // and the end tangent; the start point is zero, so it has no term. At T = 0.5 the weights
        // are 0.125, 0.5 and -0.125. At T = 1 they are 0, 1 and 0, so the rotation lands on the
        // next knot.
        float h00 = P2 - 2 * P1 + T;
        float h10 = -2 * P2 + 3 * P1;
        float h11 = P2 - P1;

        Vector3 resultVec = h00 * m0 + h10 * p2 + h11 * m1;
        return p1 * vectorToRotation(resultVec);
    }

    /// <summary>
    /// Applies the scalar rule to each component separately.
    /// </summary>
    private static Vector3 monotoneTangent(Vector3 before, Vector3 after)
    {
        return new Vector3(
            monotoneTangent(before.x, after.x), 
            monotoneTangent(before.y, after.y), 
            monotoneTangent(before.z, after.z));
    }

    /// <summary>
    /// Harmonic mean of the two neighbouring slopes, which keeps the curve from overshooting: 2 and
    /// 6 give 2*2*6/8 = 3. When the signs differ or either slope is zero the result is zero, which
    /// also rules out dividing by a zero sum.
    /// </summary>
    private static float monotoneTangent(float before, float after)
    {
        bool beforeAfterDifferentSigns = before * after <= 0;
        if (beforeAfterDifferentSigns)
        {
            return 0f; // local extremum
        }
        return 2 * before * after / (before + after);
    }

    /// <summary>
    /// Converts a rotation to axis times angle in degrees. ToAngleAxis gives 0 to 360, so angles
    /// above 180 become the equivalent negative turn (350 becomes -10) to keep the short way round.
    /// Near-identity rotations, whose axis can be NaN, become the zero vector.
    /// </summary>
    private static Vector3 rotationToVector(Quaternion q)
    {
        q.ToAngleAxis(out float angle, out Vector3 axis);
        if (angle > 180f)
        {
            angle -= 360f;
        }
        if (Mathf.Abs(angle) < 0.0001f || float.IsNaN(axis.x))
        {
            return Vector3.zero;
        }
        return axis * angle;
    }

    /// <summary>
    /// Inverse of rotationToVector: the vector's length is the angle in degrees and its direction
    /// is the axis. Very short vectors give the identity instead of dividing by almost zero.
    /// </summary>
    private static Quaternion vectorToRotation(Vector3 v)
    {
        float magnitude = v.magnitude;
        if (magnitude < 0.000001f)
        {
            return Quaternion.identity;
        }
        else
        {
            return Quaternion.AngleAxis(magnitude, v / magnitude);
        }
    }    
    
    /// <summary>
    /// Out-of-range indices become the first or last keyframe, which is how getRot treats
    /// neighbours beyond the ends.
    /// </summary>
    Quaternion knotRotation(int index)
    {
        index = Mathf.Clamp(index, 0, cutscene.positions.Length - 1);
        return Quaternion.Euler(cutscene.positions[index].rot);
    }

    /// <summary>
    /// Must be called once per frame. The debug keys run first regardless of playback; then either
    /// the active cutscene advances or, when idle, U can start one.
    /// </summary>
    public void update()
    {
        // Logs the player position and camera rotation as a CutScenePosition initializer ready to
        // paste when authoring keyframes.
        if (Input.GetKeyDown(KeyCode.O))
        {
            string v(Vector3 p)
            {
                return $"new Vector3({p.x}f, {p.y}f, {p.z}f)";
            }
            
            Vector3 pos = PiperMain.p.game.playerObject.transform.position;
            Vector3 rot = PiperMain.p.game.playerObject.characterCamera.transform.rotation.eulerAngles;
            Debug.Log($"new CutScenePosition{{ pos = {v(pos)}, rot = {v(rot)} }},");
        }

        if (Input.GetKeyDown(KeyCode.I) && cutscene != null)
        {
            keyframeJump += 1;
            if (keyframeJump >= this.cutscene.positions.Length)
            {
                keyframeJump = 0;
            }

            Debug.Log("JUMP " + keyframeJump);
            PiperMain.p.game.playerObject.teleport
            (
                this.cutscene.positions[keyframeJump].pos,
                this.cutscene.positions[keyframeJump].rot
            );
        }

        if (Input.GetKeyDown(KeyCode.K) && cutscene != null)
        {
            keyframeJump -= 1;
            if (keyframeJump < 0 )
            {
                keyframeJump = this.cutscene.positions.Length - 1;
            }
            
            Debug.Log("JUMP " + keyframeJump);
            PiperMain.p.game.playerObject.teleport
            (
                this.cutscene.positions[keyframeJump].pos,
                this.cutscene.positions[keyframeJump].rot
            );
        }

        if (spline != null)
        {
            // t can equal exactly 1 because u is capped at 1 below, and a pending hold on the last
            // knot keeps playback alive until it runs out.
            if ((t == 1f && holdRemaining <= 0f) || Input.GetKeyDown(KeyCode.U))
            {
                stop();
                return;
            }

            int segmentIndex = SplineUtility.SplineToCurveT(spline, t, out float segmentLocalT);
            var curve = spline.GetCurve(segmentIndex);
            // SmoothStep eases position within each curve, so the camera slows to a stop at every
            // knot; for example, a local t of 0.25 becomes 0.15625. The rotation below is
            // evaluated from the unsmoothed t.
            segmentLocalT = Mathf.SmoothStep(0f, 1f, segmentLocalT);
            var pos = (Vector3)CurveUtility.EvaluatePosition(curve, segmentLocalT);
            Vector3 euler = getRot(t).eulerAngles;

            if (cutscene.rollCameraSpeed != 0.0f)
            {
                // Roll builds on the player's current roll: 15 degrees per second at 60 frames per
                // second adds 0.25 degrees a frame.
                float newRoll = PiperMain.p.game.playerObject.currentRollAngle +  Time.deltaTime * cutscene.rollCameraSpeed;
                euler.z = newRoll;
            }
            
            // This runs even during a hold, so the camera is set to the held pose every frame.
            PiperMain.p.game.playerObject.teleport(pos, euler);
            
            // Speed eases from the current segment's speed toward the next segment's; the next
            // index is capped at the last keyframe.
            float currSpeed = getSpeedForSegment(segmentIndex);
            float nextSpeed = getSpeedForSegment(Math.Min(segmentIndex + 1, this.cutscene.positions.Length - 1));
            float realSpeed = Mathf.Lerp(currSpeed, nextSpeed, segmentLocalT);
            
            // While a hold lasts, t does not advance; the hold counts down in frame time.
            if (holdRemaining > 0f)
            {
                holdRemaining -= Time.deltaTime;
                return;
            }
            
            // Dividing by the total spline length turns metres per second into spline parameter
            // per second: on a 70 m spline at 7 m/s with a 0.02 s frame, t grows by 0.002.
            float u = Math.Min(t + Time.deltaTime * (realSpeed/spline.GetLength()), 1f);
            // Visits every knot u has passed since the last frame; the first one with a hold pulls
            // u back to that knot and starts its hold, so a long frame cannot skip it. The last
            // knot uses exactly 1 to match the cap above.
            while (nextKnot < cutscene.positions.Length)
            {
                float knotT = (nextKnot == cutscene.positions.Length - 1)
                    ? 1f : SplineUtility.CurveToSplineT(spline, nextKnot);
                if (knotT > u) break;
                float hold = cutscene.positions[nextKnot].holdSeconds;
                nextKnot++;
                if (hold > 0f)
                {
                    u = knotT;
                    holdRemaining = hold;
                    break;
                }
            }
            t = u;
        }
        else
        {
            // When idle, U skips the rest of a pending request's delay, or otherwise replays the
            // last cutscene including its onStart hook.
            if (Input.GetKeyDown(KeyCode.U))
            {
                if (requestedCutsceneIndex > -1)
                {
                    start(requestedCutsceneIndex);
                    requestedCutsceneIndex = -1;
                }
                else if (cutscene != null)
                {
                    play();
                }
            }
        }
    }

    /// <summary>
    /// Walks back from the segment's start knot to the nearest knot with a nonzero speedMPerSec, so
    /// an override lasts until the next one; with none, the cutscene default applies. In "fly to
    /// substrate room", segments 5 to 7 run at 5, segments 8 onward at 1 and the earlier ones at 3.
    /// </summary>
    private float getSpeedForSegment(int segment)
    {
        for (int i = segment; i >= 0; i--)
        {
            if (cutscene.positions[i].speedMPerSec != 0f)
            {
                return cutscene.positions[i].speedMPerSec;
            }
        }
        
        return cutscene.speedMPerSec;
    }

    /// <summary>
    /// Must run every physics step. It counts toward a pending requestStart and, while a cutscene
    /// with rebuild settings plays, steps its builder with the game world and input manager.
    /// </summary>
    public void fixedUpdate()
    {
        if (this.requestedCutsceneIndex > -1)
        {
            fixedUpdatesSinceRequested++;
            if (fixedUpdatesSinceRequested > START_DELAY_FIXED_UPDATES)
            {
                start(requestedCutsceneIndex);
                requestedCutsceneIndex = -1;
            }
        }

        if (this.isPlaying && this.builder != null)
        {
            builder.doUpdate(PiperMain.p.game.world, PiperMain.p.game.inputActionManager);
        }
    }
}
