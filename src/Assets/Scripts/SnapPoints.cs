using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// One marker of a <see cref="SnapPointSet"/>: a placement target at a fixed grid
/// position. Holding the secondary action removes the whole set.
/// </summary>
public class SnapPoint : PlacementTargetProvider, IInteractable, TooltipProvider
{
    /// <summary>
    /// Seconds the secondary action must be held.
    /// </summary>
    private const float RemoveHoldSeconds = 1.5f;

    [NonSerialized]
    public SnapPointSet set;
    [NonSerialized]
    public float visualSize;

    public bool pointEnabled { get; private set; }

    public void SetEnabled(bool value)
    {
        // The collider is switched off too, so interaction rays cannot hit a disabled point.
        // Update also skips drawing it.
        pointEnabled = value;
        enabled = value;
        GetComponent<Collider>().enabled = value;
    }

    /// <summary>
    /// Always the marker's own position, whatever was hit, so placement snaps to the grid point.
    /// </summary>
    public override Vector3 GetPlacementPosition(Vector3 hitPoint)
    {
        return transform.position;
    }

    /// <summary>
    /// All points share the set's plane normal.
    /// </summary>
    public override Vector3 GetPlacementNormal(Vector3 hitPoint)
    {
        return set.normal;
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "";
        actionEnabled = false;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public float secondaryInteractionTime()
    {
        return RemoveHoldSeconds;
    }

    public string GetSecondaryVerb()
    {
        return "Remove snap points";
    }

    public void InteractSecondary(InteractionMode interactionMode)
    {
        // Removes every point of the set, not just this one.
        set.Remove();
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return CrosshairStyle.Default;
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        return new List<VisualElement>();
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
    }
}

/// <summary>
/// A flat grid of <see cref="SnapPoint"/>s laid out on a surface plane, growing from
/// the data's origin along its two axes. Each point samples the surface beneath it to
/// find which placement types it allows; points over no usable surface are disabled.
/// </summary>
public class SnapPointSet : MonoBehaviour
{
    /// <summary>Largest number of points a single set may have.</summary>
    public const int MaxPoints = 900;

    /// <summary>
    /// How far above the plane the surface probe starts (and, doubled, how far it reaches).
    /// </summary>
    public const float SurfaceTolerance = 0.01f;

    private const float ColliderThickness = 0.04f;

    /// <summary>
    /// Layers the surface probe may hit.
    /// </summary>
    private static int SurfaceMask
    {
        get
        {
            if (_surfaceMask == -1)
            {
                // Built on first use. -1 can mark "not built" because the real mask always has
                // these bits cleared.
                _surfaceMask = ~(
                    (1 << 0) |
                    (1 << 2) |
                    (1 << 3) |
                    (1 << 9) |
                    (1 << 12) |
                    (1 << 14));
            }
            return _surfaceMask;
        }
    }

    public static readonly List<SnapPointSet> all = new List<SnapPointSet>();

    public SnapPointSetData data;
    public readonly List<SnapPoint> points = new List<SnapPoint>();

    public Vector3 normal => data.normal;
    public Vector3 axisU => data.axisU;
    public Vector3 axisV => data.axisV;

    /// <summary>The rotation whose up is the plane normal and whose forward lies in the plane.</summary>
    public static Quaternion PlaneRotation(Vector3 normal, Vector3 axisU)
    {
        // Forward is axisU × normal, which lies in the plane. With up set to the normal, the
        // marker's local y runs along the normal.
        return Quaternion.LookRotation(Vector3.Cross(axisU, normal), normal);
    }

    /// <summary>Surface-aligned basis: U is horizontal along the surface (world right for near-horizontal faces), V completes the frame.</summary>
    public static void ComputeAxes(Vector3 normal, out Vector3 axisU, out Vector3 axisV)
    {
        // On a near-horizontal face, up × normal is almost zero, so world right is used instead.
        // |dot| > 0.99 means within about 8 degrees.
        Vector3 fallback = Mathf.Abs(Vector3.Dot(normal, Vector3.up)) > 0.99f ? Vector3.right : Vector3.Cross(Vector3.up, normal);
        axisU = Vector3.ProjectOnPlane(fallback, normal).normalized;
        axisV = Vector3.Cross(normal, axisU);
    }

    /// <summary>
    /// Cell counts along each edge: whole spacing-multiples of the edge lengths, plus
    /// one when the layout is not shifted (points then sit on both edges).
    /// </summary>
    public static void CountCells(float width, float height, float spacing, bool shifted, out int countU, out int countV)
    {
        int countShift = shifted
            ? 0
            : 1;
        // The 0.0001 lets a quotient such as 29.99999 floor to 30 rather than 29. E.g. width 3
        // with spacing 1 gives 4 points when not shifted and 3 when shifted.
        countU = Mathf.FloorToInt(Mathf.Abs(width) / spacing + 0.0001f) + countShift;
        countV = Mathf.FloorToInt(Mathf.Abs(height) / spacing + 0.0001f) + countShift;
    }

    /// <summary>
    /// Position of cell (i, j), growing from the origin in the direction of the signed
    /// width and height; a shifted layout places every cell at its centre (half a
    /// spacing in on both axes).
    /// </summary>
    public static Vector3 PointPosition(SnapPointSetData d, int i, int j)
    {
        float shift = d.shifted
            ? 0.5f
            : 0;
        // A negative width or height grows the grid along -axisU or -axisV. E.g. shifted with
        // spacing 2, cell 0 sits 1 unit in on each axis.
        return d.origin
            + d.axisU * (Mathf.Sign(d.width) * (i + shift) * d.spacing)
            + d.axisV * (Mathf.Sign(d.height) * (j + shift) * d.spacing);
    }

    public static bool TryCreate(SnapPointSetData data, out SnapPointSet set)
    {
        set = null;
        CountCells(data.width, data.height, data.spacing, data.shifted, out int countU, out int countV);
        // A grid with no cells on either axis, or more than MaxPoints in total, is refused: 30 ×
        // 30 passes and 31 × 30 does not.
        if (countU < 1 || countV < 1 || countU * countV > MaxPoints)
        {
            return false;
        }
        GameObject go = new GameObject("SnapPointSet");
        set = go.AddComponent<SnapPointSet>();
        set.data = data;
        set.Build(countU, countV);
        all.Add(set);
        return true;
    }

    public static void DestroyAll()
    {
        // The loop runs backwards because Remove takes each set out of all while it runs.
        for (int i = all.Count - 1; i >= 0; i--)
        {
            all[i].Remove();
        }
    }

    private void Build(int countU, int countV)
    {
        // The marker is half the spacing, held between 0.1 and 1. Spacing 0.5 gives 0.25 and
        // spacing 4 gives 1. The drawn dot is capped again at 0.3.
        float markerSize = Mathf.Clamp(data.spacing * 0.5f, 0.1f, 1);
        float dotSize = Mathf.Min(markerSize, 0.3f);
        for (int i = 0; i < countU; i++)
        {
            for (int j = 0; j < countV; j++)
            {
                Vector3 pos = PointPosition(data, i, j);
                GameObject pointObject = new GameObject("SnapPoint");
                pointObject.transform.SetParent(transform, worldPositionStays: false);
                pointObject.transform.SetPositionAndRotation(pos, PlaneRotation(data.normal, data.axisU));
                pointObject.layer = LayerMask.NameToLayer("InteractionOnly");
                pointObject.AddComponent<BoxCollider>().size = new Vector3(markerSize, ColliderThickness, markerSize);

                SnapPoint snapPoint = pointObject.AddComponent<SnapPoint>();
                snapPoint.set = this;
                snapPoint.visualSize = dotSize;
                // The surface is sampled only here. Later changes beneath a point do not change
                // whether it is enabled.
                snapPoint.AllowedPlacementTypes = SampleSurface(pos, data.normal);
                snapPoint.SetEnabled(snapPoint.AllowedPlacementTypes != PlacementTargetProvider.PlacementTypes.None);
                points.Add(snapPoint);
            }
        }
    }

    /// <summary>
    /// Probes the surface under a point and returns the placement types of the nearest
    /// enabled placement target hit, or none.
    /// </summary>
    private static PlacementTargetProvider.PlacementTypes SampleSurface(Vector3 pos, Vector3 normal)
    {
        // The probe starts SurfaceTolerance above the point and reaches the same distance below
        // it, so only surfaces within 0.01 of the plane count.
        Vector3 origin = pos + normal * SurfaceTolerance;

        // RaycastAll + min-distance instead of a single Raycast, so the nearest
        // surface decides even when several colliders are hit.
        RaycastHit[] hits = Physics.RaycastAll(
            new Ray(origin, -normal),
            SurfaceTolerance * 2,
            SurfaceMask,
            QueryTriggerInteraction.Collide);

        float nearest = float.MaxValue;
        PlacementTargetProvider.PlacementTypes result = PlacementTargetProvider.PlacementTypes.None;
        foreach (RaycastHit hit in hits)
        {
            // On an exact tie, the earlier hit in the array wins.
            if (hit.distance >= nearest)
            {
                continue; // not strictly nearer - keep the current result
            }
            nearest = hit.distance;
            PlacementTargetProvider provider = hit.collider.GetComponent<PlacementTargetProvider>();
            // The nearest hit decides even when it has no enabled provider, so it hides any usable
            // surface farther along the ray.
            result = provider != null && provider.enabled ? provider.AllowedPlacementTypes : PlacementTargetProvider.PlacementTypes.None;
        }
        return result;
    }

    public void Remove()
    {
        // The set leaves all at once because Destroy only takes effect later in the frame.
        // OnDestroy covers destruction by any other path.
        all.Remove(this);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        all.Remove(this);
    }

    private void Update()
    {
        EnsureDrawAssets();
        Quaternion rotation = PlaneRotation(data.normal, data.axisU);
        foreach (SnapPoint point in points)
        {
            if (!point.pointEnabled)
            {
                continue;
            }
            // The dot is lifted 0.005 along the normal so it draws just above the surface it
            // marks.
            Matrix4x4 matrix = Matrix4x4.TRS(point.transform.position + data.normal * 0.005f, rotation, Vector3.one * point.visualSize);
            Graphics.DrawMesh(_dotMesh, matrix, MaterialFor(point.AllowedPlacementTypes), 0);
        }
    }

    public static Mesh DotMesh
    {
        get
        {
            EnsureDrawAssets();
            return _dotMesh;
        }
    }

    public static Material MaterialFor(PlacementTargetProvider.PlacementTypes types)
    {
        EnsureDrawAssets();
        // The null check also catches cached materials that Unity has destroyed; these are built
        // again.
        if (_dotMaterials.TryGetValue(types, out Material mat) && mat != null)
        {
            return mat;
        }
        Material material = new Material(_dotBaseMaterial);
        material.color = TintFor(types);
        // Shaders that read _BaseColor instead of _Color get the tint too.
        if (material.HasProperty("_BaseColor"))
        {
            material.SetColor("_BaseColor", material.color);
        }
        _dotMaterials[types] = material;
        return material;
    }

    /// <summary>White untinted; pipes-only blue; buildings-only orange; both green.</summary>
    public static Color TintFor(PlacementTargetProvider.PlacementTypes types)
    {
        bool pipes = (types & PlacementTargetProvider.PlacementTypes.Pipes) != PlacementTargetProvider.PlacementTypes.None;
        // Reactor placement counts as buildings for the tint.
        bool buildings = (types & (PlacementTargetProvider.PlacementTypes.Buildings | PlacementTargetProvider.PlacementTypes.Reactor)) != PlacementTargetProvider.PlacementTypes.None;
        if (!pipes && !buildings)
        {
            return new Color(1, 1, 1, 0.5f);
        }
        if (pipes && buildings)
        {
            return new Color(0.3f, 1, 0.5f, 0.9f);
        }
        if (pipes)
        {
            return new Color(0.3f, 0.7f, 1, 0.9f);
        }
        return new Color(1, 0.7f, 0.2f, 0.9f);
    }

    private static void EnsureDrawAssets()
    {
        if (_dotMesh == null)
        {
            _dotMesh = BuildDiscMesh();
        }
        if (_dotBaseMaterial == null)
        {
            _dotBaseMaterial = new Material(Shader.Find("Sprites/Default"));
            // Copies made from a lost base material are dropped so they are rebuilt from the new
            // one.
            _dotMaterials.Clear();
        }
    }

    private static Mesh BuildDiscMesh()
    {
        // Unit (diameter 1) triangle-fan disc in the local XZ plane - scaled per
        // point at draw time
        Vector3[] v = new Vector3[1 + 16];
        int[] t = new int[16 * 3];
        for (int i = 0; i < 16; i++)
        {
            float a = i * Mathf.PI * 2 / 16;
            v[1 + i] = new Vector3(Mathf.Cos(a) * 0.5f, 0, Mathf.Sin(a) * 0.5f);
            t[i * 3 + 0] = 0;
            // The modulo closes the fan: the last triangle joins vertex 16 back to vertex 1.
            t[i * 3 + 1] = (i + 1) % 16 + 1;
            t[i * 3 + 2] = 1 + i;
        }
        Mesh mesh = new Mesh { name = "SnapPointDisc", vertices = v, triangles = t };
        mesh.RecalculateNormals();
        return mesh;
    }

    private static int _surfaceMask = -1;
    private static readonly Dictionary<PlacementTargetProvider.PlacementTypes, Material> _dotMaterials = new Dictionary<PlacementTargetProvider.PlacementTypes, Material>();
    private static Mesh _dotMesh;
    private static Material _dotBaseMaterial;
}
