/*
 * Geometry helpers for links between collectors and scrubbers, plus a reusable pool of line,
 * sphere and ring visuals. ReactorLinks turns prefab offsets into world link points using a prop's
 * stored Euler angles. It scans the prop slabs for scrubbers or for scrubber positions already
 * claimed by collectors, and tests line of sight against two physics layers. LinkLineSet is driven
 * each frame as Begin, then any Line, Sphere and Ring calls, then End, which deactivates whatever
 * that frame did not use.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ReactorLinks
{
    // Layers that block a link line.
    public const int BlockingMask = (1 << 6) | (1 << 15);

    /// <summary>
    /// Offsets come from the prefabs in prop-local space; the point helpers below rotate them into
    /// world space.
    /// </summary>
    public static Vector3 collectorLinkPointOffset => CollectorBehaviour.prefabLinkPointOffset();
    public static Vector3 scrubberTargetOffset => ScrubberBehaviour.prefabTargetOffset();

    public static unsafe Vector3 collectorLinkPoint(Prop* collector) =>
        collector->position + Quaternion.Euler(collector->eulerRotation) * collectorLinkPointOffset;

    public static unsafe Vector3 scrubberTargetPoint(Prop* scrubber) =>
        scrubber->position + Quaternion.Euler(scrubber->eulerRotation) * scrubberTargetOffset;

    /// <summary>
    /// Every slab slot up to size is visited, so freed slots are filtered out by the allocated
    /// flag.
    /// </summary>
    public static unsafe List<PropHandle> allScrubbers(World world)
    {
        List<PropHandle> ret = new();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == PropPrototypeId.Scrubber)
                ret.Add(prop->getHandleToSelf());
        }
        return ret;
    }

    // Scrubber positions already linked to a collector, ignoring the given one.
    public static unsafe HashSet<Vec3f> linkedScrubberPositions(World world, Prop* except = null)
    {
        HashSet<Vec3f> ret = new();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            // Comparing against the except pointer lets a caller leave out one collector, so that
            // collector's own scrubber is not counted as taken.
            if (prop != except
                && prop->slabHeader.allocated
                && prop->prototypeId == PropPrototypeId.Collector
                && prop->data.slotCrafter.scrubberLinked)
                ret.Add(prop->data.slotCrafter.linkedScrubberPos);
        }
        return ret;
    }

    /// <summary>
    /// True when no non-trigger collider on the blocking layers lies on the segment.
    /// </summary>
    public static bool canSee(Vector3 from, Vector3 to) =>
        !Physics.Linecast(from, to, BlockingMask, QueryTriggerInteraction.Ignore);

    public static bool firstBlock(Vector3 from, Vector3 to, out Vector3 hitPoint)
    {
        if (Physics.Linecast(from, to, out RaycastHit hit, BlockingMask, QueryTriggerInteraction.Ignore))
        {
            hitPoint = hit.point;
            return true;
        }
        // hitPoint carries no meaning when the method returns false.
        hitPoint = default;
        return false;
    }
}

// Per-frame line + sphere pool.
//
// End() hides unused entries — call Clear() to hide everything at once.
public class LinkLineSet
{
    /// <summary>
    /// Default on-screen floor for line width, in pixels.
    /// </summary>
    private const float DefaultLinePixels = 2f;

    private readonly Transform _parent;
    private readonly Material _material;
    private readonly Material _ringMaterial;
    private readonly Mesh _ringMesh;
    private readonly Quaternion _ringFacing;
    private readonly float _ringUnitScale;
    private readonly List<LineRenderer> _lines = new();
    private readonly List<Transform> _spheres = new();
    private int _lineCount;
    private int _sphereCount;
    private Renderer _ring;
    private bool _ringUsed;

    // Minimum line width in world units.
    private readonly float _lineWidth;

    public LinkLineSet(Transform parent, float width = 0.08f, Mesh ringMesh = null)
    {
        _parent = parent;
        _lineWidth = width;
        Shader shader = Shader.Find("Sprites/Default");
        _material = shader != null ? new Material(shader) : null;
        // Without a ring mesh or a shader, the ring fields stay unset and Ring later does nothing.
        if (ringMesh == null || shader == null) return;

        _ringMesh = ringMesh;
        // Render queue 3100 draws the ring after Unity's standard transparent queue of 3000.
        _ringMaterial = new Material(shader) { renderQueue = 3100 };
        Vector3 ds = ringMesh.bounds.size;
        // The thinnest bounds axis is taken as the mesh's facing axis, which _ringFacing later
        // rotates onto forward.
        Vector3 flat = ds.x <= ds.y && ds.x <= ds.z ? Vector3.right
                     : ds.y <= ds.z ? Vector3.up
                     : Vector3.forward;
        _ringFacing = Quaternion.FromToRotation(flat, Vector3.forward);
        float worst = Mathf.Max(ds.x, ds.y, ds.z);
        // Normalises the largest extent to one unit: bounds of 2 x 2 x 0.01 give a scale of 0.5,
        // so a scale of d produces a ring d units wide.
        _ringUnitScale = worst > 0f ? 1f / worst : 1f;
    }

    public void Begin()
    {
        _lineCount = 0;
        _sphereCount = 0;
        _ringUsed = false;
    }

    // World units spanned by one screen pixel at this distance from the camera;
    // 0 when there is no main camera.
    public static float worldPerPixel(Vector3 position)
    {
        Camera cam = Camera.main;
        if (cam == null) return 0f;
        float distance = Vector3.Distance(cam.transform.position, position);
        // Divides the view-frustum height at that distance by the screen height; at 10 units, a
        // 60-degree field of view and 1080 pixels, the result is about 0.0107.
        return 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Screen.height;
    }

    public void Line(Vector3 a, Vector3 b, Color color, float minPixels = DefaultLinePixels)
    {
        // The pool grows only when every existing line is already in use this frame; entries are
        // reused, never destroyed.
        if (_lineCount == _lines.Count)
        {
            GameObject go = new("LinkLine");
            go.transform.SetParent(_parent, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.startWidth = lr.endWidth = _lineWidth;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            if (_material != null) lr.sharedMaterial = _material;
            _lines.Add(lr);
        }
        LineRenderer line = _lines[_lineCount++];
        line.gameObject.SetActive(true);
        line.startColor = line.endColor = color;
        // Each end gets the larger of the fixed width and minPixels at that end's own distance, so
        // lines far from the camera stay visible.
        line.startWidth = Mathf.Max(_lineWidth, minPixels * worldPerPixel(a));
        line.endWidth = Mathf.Max(_lineWidth, minPixels * worldPerPixel(b));
        line.SetPosition(0, a);
        line.SetPosition(1, b);
    }

    public void Sphere(Vector3 position, Color color, float radius = 0.4f)
    {
        if (_sphereCount == _spheres.Count)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The collider is removed and the sphere put on layer 2, Unity's Ignore Raycast layer,
            // so markers do not intercept raycasts.
            Object.Destroy(go.GetComponent<Collider>());
            go.layer = 2;
            go.transform.SetParent(_parent, false);
            if (_material != null) go.GetComponent<Renderer>().sharedMaterial = _material;
            _spheres.Add(go.transform);
        }
        Transform s = _spheres[_sphereCount++];
        s.gameObject.SetActive(true);
        s.position = position;
        s.localScale = Vector3.one * radius * 2f;
        // Reading material gives this renderer its own material instance, so each sphere keeps its
        // own colour.
        s.GetComponent<Renderer>().material.color = color;
    }

    // A single ring mesh facing the camera, scaled to worldDiameter with a
    // screen-space floor of minPixels.
    public void Ring(Vector3 position, Color color, float worldDiameter, float minPixels)
    {
        if (_ringMesh == null || Camera.main == null) return;

        // Only one ring exists, so a second Ring call in the same frame moves that ring instead of
        // adding another.
        if (_ring == null)
        {
            GameObject quad = new("LinkTargetRing");
            quad.layer = 2;
            quad.transform.SetParent(_parent, false);
            quad.AddComponent<MeshFilter>().sharedMesh = _ringMesh;
            _ring = quad.AddComponent<MeshRenderer>();
            _ring.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _ring.receiveShadows = false;
            _ring.sharedMaterial = _ringMaterial;
        }
        _ringUsed = true;
        _ring.gameObject.SetActive(true);
        Transform quadT = _ring.transform;
        Transform camera = Camera.main.transform;
        quadT.position = position;
        // Points the ring along the camera's view ray; _ringFacing then turns the mesh's flat axis
        // onto that direction.
        quadT.rotation = Quaternion.LookRotation(position - camera.position, camera.up) * _ringFacing;
        // The diameter gets the same pixel floor as lines, and multiplying by _ringUnitScale
        // converts it into mesh scale.
        quadT.localScale = Vector3.one * (Mathf.Max(worldDiameter, minPixels * worldPerPixel(position)) * _ringUnitScale);
        _ringMaterial.color = color;
    }

    public void End()
    {
        for (int i = _lineCount; i < _lines.Count; i++)
            _lines[i].gameObject.SetActive(false);
        for (int i = _sphereCount; i < _spheres.Count; i++)
            _spheres[i].gameObject.SetActive(false);
        if (_ring != null && !_ringUsed)
            _ring.gameObject.SetActive(false);
    }

    /// <summary>
    /// Begin followed by End with no draws in between hides every pooled object.
    /// </summary>
    public void Clear()
    {
        Begin();
        End();
    }
}
