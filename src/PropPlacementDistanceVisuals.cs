/*
 * Shows and checks distance rules for placing a prop. It draws lines from the placement point to
 * nearby props that must be avoided and to the closest anchor prop, and it decides whether the
 * avoid, anchor-capacity and cold rules allow the placement. Update searches the scene with
 * overlap spheres and caches what it finds. IsPlacementAllowed reads those caches, so it reflects
 * the most recent Update call. Initialize must run before Update, because it creates the lists
 * that the line code indexes. Line renderers are created lazily under the parent, reused between
 * frames, and hidden by Cleanup rather than destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PropPlacementDistanceVisuals
{
    /// <summary>
    /// Runtime-only state, excluded from serialization. Only the four materials are serialized.
    /// </summary>
    [NonSerialized] private Transform _parent;
    [NonSerialized] private List<LineRenderer> _avoidLines;
    [NonSerialized] private LineRenderer _anchorLine;
    [NonSerialized] private List<PropBehaviour> _cachedAvoids;
    [NonSerialized] private PropBehaviour _cachedAnchor;

    public Material avoidLineMaterial;
    public Material avoidLineMaterialInRange;
    public Material anchorLineMaterial;
    public Material anchorLineMaterialInRange;

    private const int ArcSegments = 20;
    /// <summary>
    /// Also used as the factor that turns line length into arc height.
    /// </summary>
    private const float SamePlaneDotThreshold = 0.3f;

    public void Initialize(Transform parent)
    {
        _parent = parent;
        _avoidLines = new List<LineRenderer>();
        _cachedAvoids = new List<PropBehaviour>();
    }

    public void Update(Vector3 placementPos, Vector3 planeNormal, PropPlacementSettings settings, PropBehaviour exclude = null)
    {
        // Missing settings hide every line and empty the caches.
        if (settings == null)
        {
            Cleanup();
            return;
        }

        // Both lookups skip the optional excluded behaviour.
        _cachedAvoids = FindNearbyPropsOfType(placementPos, settings.avoidDetectionRange, settings.avoidId, exclude);
        _cachedAnchor = FindClosestPropOfType(placementPos, settings.anchorDetectionRange, settings.anchorId, exclude);

        UpdateAvoidLines(placementPos, planeNormal, settings);
        UpdateAnchorLine(placementPos, planeNormal, settings);
    }

    // returns true if placement is allowed by avoid/anchor constraints
    public bool IsPlacementAllowed(Vector3 placementPos, PropPlacementSettings settings, out string reason, PropHandle excludeSelf = default)
    {
        if (settings == null)
        {
            reason = "";
            return true;
        }

        // Uses the avoid list cached by the last Update, so only props within avoidDetectionRange
        // are tested. The first one strictly closer than avoidMinDistance fails the check.
        if (settings.avoidId != PropPrototypeId.None && _cachedAvoids != null)
        {
            foreach (PropBehaviour avoid in _cachedAvoids)
            {
                if (Vector3.Distance(placementPos, avoid.transform.position) < settings.avoidMinDistance)
                {
                    reason = "Too close to " + PropPrototypes.instance[settings.avoidId].name;
                    return false;
                }
            }
        }

        if (settings.anchorId != PropPrototypeId.None)
        {
            // A missing anchor, meaning none was found within the detection range, fails the same
            // way as one that is too far away.
            if (_cachedAnchor == null || Vector3.Distance(placementPos, _cachedAnchor.transform.position) > settings.anchorMaxDistance)
            {
                reason = "Too far from " + PropPrototypes.instance[settings.anchorId].name;
                return false;
            }

            // anchor has limited capacity — refuse placement once it is full
            if (settings.anchorUsesCapacity)
            {
                // excludeSelf is passed through to the occupancy count. For example, occupancy 3
                // against capacity 3 refuses the placement.
                int occupied = PropLogic.GetAreaFluidSourceOccupancy(PiperMain.p.game.world, _cachedAnchor.propHandle, excludeSelf);
                int capacity = PropLogic.GetAreaFluidSourceCapacity(PiperMain.p.game.world, _cachedAnchor.propHandle);
                if (occupied >= capacity)
                {
                    reason = PropPrototypes.instance[settings.anchorId].name + " is full";
                    return false;
                }
            }
        }

        // The cold check writes its own refusal reason.
        if (settings.needsCold && !PropLogic.CanPlaceNeedsCold(PiperMain.p.game.world, placementPos, excludeSelf, settings.usesColdCapacity, out reason))
        {
            return false;
        }
        reason = "";
        return true;
    }

    public void Cleanup()
    {
        if (_avoidLines != null)
        {
            foreach (LineRenderer lr in _avoidLines)
            {
                if (lr != null)
                    lr.gameObject.SetActive(false);
            }
        }
        if (_anchorLine != null) _anchorLine.gameObject.SetActive(false);
        _cachedAvoids?.Clear();
        _cachedAnchor = null;
    }

    private void UpdateAvoidLines(Vector3 placementPos, Vector3 planeNormal, PropPlacementSettings settings)
    {
        // Grows the pool to match the number of cached avoids. Lines beyond that count are hidden
        // below.
        EnsureAvoidLineCount(_cachedAvoids.Count);
        for (int i = 0; i < _cachedAvoids.Count; i++)
        {
            _avoidLines[i].gameObject.SetActive(true);
            // The in-range material is used under the same strict less-than test that
            // IsPlacementAllowed applies.
            Material lineMaterial = Vector3.Distance(placementPos, _cachedAvoids[i].transform.position) < settings.avoidMinDistance ? avoidLineMaterialInRange : avoidLineMaterial;
            UpdateLine(_avoidLines[i], placementPos, _cachedAvoids[i].transform.position, planeNormal, lineMaterial);
        }
        for (int i = _cachedAvoids.Count; i < _avoidLines.Count; i++)
        {
            _avoidLines[i].gameObject.SetActive(false);
        }
    }

    private void UpdateAnchorLine(Vector3 placementPos, Vector3 planeNormal, PropPlacementSettings settings)
    {
        if (_cachedAnchor == null)
        {
            if (_anchorLine != null) _anchorLine.gameObject.SetActive(false);
            return;
        }

        if (_anchorLine == null)
        {
            _anchorLine = CreateLineRenderer("AnchorLine");
        }
        _anchorLine.gameObject.SetActive(true);

        // Uses less-than-or-equal, matching IsPlacementAllowed, which only rejects distances
        // strictly greater than the maximum.
        Material lineMaterial = Vector3.Distance(placementPos, _cachedAnchor.transform.position) <= settings.anchorMaxDistance ? anchorLineMaterialInRange : anchorLineMaterial;

        UpdateLine(_anchorLine, placementPos, _cachedAnchor.transform.position, planeNormal, lineMaterial);
    }

    private void UpdateLine(LineRenderer lr, Vector3 from, Vector3 to, Vector3 planeNormal, Material mat)
    {
        // A null material leaves the renderer's current material unchanged.
        if (mat != null)
            lr.material = mat;

        // The start is lifted 0.02 along the normal so the line sits just above the surface rather
        // than inside it.
        Vector3 lineStart = from + planeNormal * 0.02f;

        // if the direction from->to is roughly parallel to the surface,
        // lifting the whole line doesn't help — instead bow it upward so it arcs above the surface
        float candidateDotProcut = Mathf.Abs(Vector3.Dot((to - from).normalized, planeNormal));
        // A dot product below 0.3 means the direction is more than about 72.5° away from the
        // normal, so it lies close to the surface plane.
        bool samePlane = candidateDotProcut < SamePlaneDotThreshold;
        if (samePlane)
        {
            // Height is 0.3 of the line length, capped at 2. A 4-unit line bows 1.2, and a 10-unit
            // line would bow 3 but is capped at 2.
            float arcHeight = Mathf.Min(Vector3.Distance(lineStart, to) * SamePlaneDotThreshold, 2f);
            // 20 segments need 21 points.
            lr.positionCount = ArcSegments + 1;
            for (int i = 0; i <= ArcSegments; i++)
            {
                float t = (float)i / ArcSegments;
                Vector3 pos = Vector3.Lerp(lineStart, to, t);
                // parabola: 0 at ends, arcHeight at middle
                pos += planeNormal * (arcHeight * 4f * t * (1f - t));
                lr.SetPosition(i, pos);
            }
            return;
        }

        // Lines that leave the surface steeply are drawn straight.
        lr.positionCount = 2;
        lr.SetPosition(0, lineStart);
        lr.SetPosition(1, to);
    }

    private void EnsureAvoidLineCount(int count)
    {
        while (_avoidLines.Count < count)
        {
            // Each new line is named by its index in the pool.
            _avoidLines.Add(CreateLineRenderer($"AvoidLine_{_avoidLines.Count}"));
        }
    }

    private LineRenderer CreateLineRenderer(string goName)
    {
        GameObject go = new GameObject(goName);
        go.transform.SetParent(_parent);
        LineRenderer lr = go.AddComponent<LineRenderer>();
        // Positions are given in world space, so the parent's transform does not move the lines.
        lr.useWorldSpace = true;
        lr.startWidth = 0.05f;
        lr.endWidth = 0.05f;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lr.receiveShadows = false;
        return lr;
    }

    private static List<PropBehaviour> FindNearbyPropsOfType(Vector3 center, float radius, PropPrototypeId id, PropBehaviour exclude = null)
    {
        List<PropBehaviour> result = new List<PropBehaviour>();
        if (id == PropPrototypeId.None) return result;

        HashSet<PropBehaviour> seen = new HashSet<PropBehaviour>();
        // A prop with several colliders can appear more than once here, and the seen set keeps it
        // in the results only once.
        foreach (Collider col in Physics.OverlapSphere(center, radius))
        {
            PropBehaviour prop = Utils.getPropBehaviour(col.transform);
            if (prop == null) continue;
            if (prop.PropPrototypeId != id) continue;
            if (!seen.Add(prop)) continue;
            if (prop == exclude) continue;
            result.Add(prop);
        }
        return result;
    }

    /// <summary>
    /// Returns the prop whose transform is nearest to the center, or null when none of the given
    /// type lies within the radius.
    /// </summary>
    private static PropBehaviour FindClosestPropOfType(Vector3 center, float radius, PropPrototypeId id, PropBehaviour exclude = null)
    {
        if (id == PropPrototypeId.None) return null;

        PropBehaviour closest = null;
        float closestDist = float.MaxValue;

        HashSet<PropBehaviour> seen = new HashSet<PropBehaviour>();
        foreach (Collider col in Physics.OverlapSphere(center, radius))
        {
            PropBehaviour prop = Utils.getPropBehaviour(col.transform);
            if (prop == null) continue;
            if (prop.PropPrototypeId != id) continue;
            if (!seen.Add(prop)) continue;
            if (prop == exclude) continue;
            float dist = Vector3.Distance(center, prop.transform.position);
            if (dist < closestDist)
            {
                closestDist = dist;
                closest = prop;
            }
        }
        return closest;
    }
}
