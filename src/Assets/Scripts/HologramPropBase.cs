using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Spawns a visual-only copy of a prop prefab under this transform and owns the welded meshes made
/// for it.
/// </summary>
public abstract class HologramPropBase : MonoBehaviour
{
    public float scale = 1f;

    [HideInInspector] public GameObject lastHologram;
    public Material arrowMaterial;

    protected MeshRenderer[] myRenderers;

    // Tracks what's currently showing as a hologram so a re-spawn request for the same
    // thing is a no-op. Reset to None after destroy so the next spawn always rebuilds.
    PropPrototypeId _spawnedId = PropPrototypeId.None;
    /// <summary>
    /// Part of the sameness check, so a different upgrade mask for the same id rebuilds the
    /// hologram.
    /// </summary>
    byte _spawnedMask;

    readonly List<Mesh> _weldedMeshes = new();

    protected abstract void OnHologramSpawned();

    public void SpawnHologram(PropPrototypeId id, byte upgradeMask = 0)
    {
        if (lastHologram != null)
        {
            // The existing instance is kept only when both the id and the mask match.
            if (_spawnedId == id && _spawnedMask == upgradeMask) return;
            DestroyHologram();
        }

        _spawnedId = id;
        _spawnedMask = upgradeMask;

        // The prefab path is PropPrefabs/ followed by the enum name of id.
        var prefab = Resources.Load<GameObject>("PropPrefabs/" + id);

        // Temporary inactive parent prevents Awake/OnEnable from firing
        var deactivateRoot = new GameObject();
        deactivateRoot.SetActive(false);

        var instance = Instantiate(prefab, deactivateRoot.transform);

        // Let subclasses capture refs (e.g. stack visuals) before we destroy their components
        OnBeforeComponentsDestroyed(instance);

        // Drop or keep each [HologramExclude] mesh based on the passed-in upgrade mask.
        // Bit N = upgrade index N owned → keep the mesh; bit N = 0 → drop it.
        ApplyExcludes(instance, upgradeMask);

        // Remove MonoBehaviours from full hierarchy (they're not active yet, so cleanup is safe)
        var allScripts = instance.GetComponentsInChildren<MonoBehaviour>(true);
        // DestroyImmediate is needed here: a deferred Destroy would still let Awake and OnEnable
        // run once the instance becomes active below.
        foreach (var script in allScripts)
            DestroyImmediate(script);

        // Remove Animator on root object so no animation ever plays
        var animator = instance.GetComponent<Animator>();
        if (animator != null)
            DestroyImmediate(animator);

        // Parent to self, which also activates the instance
        instance.transform.SetParent(transform);
        instance.transform.localScale = new Vector3(scale, scale, scale);

        // Destroy deactivateRoot — the instance has already been moved out from under it
        Destroy(deactivateRoot);

        lastHologram = instance;
        lastHologram.transform.localPosition = Vector3.zero;
        lastHologram.transform.localRotation = Quaternion.identity;

        // Split renderers into arrows (kept, fixed material) and everything else
        var allRenderers = lastHologram.GetComponentsInChildren<MeshRenderer>();
        var nonArrowRenderers = new List<MeshRenderer>();

        foreach (var r in allRenderers)
        {
            // Renderers named exactly "Arrow" get arrowMaterial on every slot and stay out of
            // myRenderers, so state materials, shadow changes and welding never touch them.
            if (r.gameObject.name == "Arrow")
            {
                // Swap arrow material but leave the object active
                var arrowMats = new List<Material>();
                r.GetMaterials(arrowMats);
                for (int i = 0; i < arrowMats.Count; i++)
                    arrowMats[i] = arrowMaterial;
                r.SetMaterials(arrowMats);
            }
            else
            {
                nonArrowRenderers.Add(r);
            }
        }

        // Must be set before OnHologramSpawned, because subclasses call ApplyMaterial from it.
        myRenderers = nonArrowRenderers.ToArray();

        OnHologramSpawned();

        foreach (Collider collider in instance.GetComponentsInChildren<Collider>())
            Destroy(collider);

        // Weld duplicate verts and disable shadows
        foreach (var renderer in myRenderers)
        {
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            var meshFilter = renderer.GetComponent<MeshFilter>();
            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                var welded = WeldMesh(meshFilter.sharedMesh);
                _weldedMeshes.Add(welded);
                // Each welded mesh is tracked so DestroyHologram can free it. The prefab's shared
                // mesh is left unchanged.
                meshFilter.mesh = welded;
            }
        }
    }

    // Deletes [HologramExclude] descendants whose declared upgrade index is NOT in the given
    // unlock mask. Bit N = upgrade N owned → keep the decorative mesh. The excluded objects
    // are destroyed immediately (not just deactivated), so the subsequent mesh split &
    // weld pass in SpawnHologram never even sees them.
    //
    // We skip the root so a marker placed directly on the prefab root is ignored rather
    // than nuking the entire hologram.
    static void ApplyExcludes(GameObject root, byte upgradeMask)
    {
        var excludes = root.GetComponentsInChildren<HologramExclude>(includeInactive: true);
        foreach (var ex in excludes)
        {
            // DestroyImmediate on an earlier marker may already have destroyed this nested one,
            // and Unity's null check then reports it as null.
            if (ex == null) continue;
            if (ex.gameObject == root) continue;
            // A negative index always drops the mesh. Any valid 0..7 index is kept only
            // when the matching bit is set in the caller's mask.
            int idx = ex.upgradeIndex;
            // For example, mask 0b00000101 keeps indices 0 and 2 and drops index 1. An index of 8
            // or more is always dropped.
            bool keep = idx >= 0 && idx < 8 && (upgradeMask & (1 << idx)) != 0;
            if (keep)
                ex.gameObject.SetActive(true);
            else
                DestroyImmediate(ex.gameObject);
        }
    }

    // Creates a new mesh where identical vertices are merged.
    static Mesh WeldMesh(Mesh source)
    {
        var verts = source.vertices;
        var uvs = source.uv;
        var oldToNew = new int[verts.Length];

        var newVerts = new List<Vector3>(verts.Length);
        // Only positions and the first UV set are carried over. Normals are recomputed from the
        // welded topology.
        var newUVs = uvs.Length > 0 ? new List<Vector2>(verts.Length) : null;
        var dict = new Dictionary<Vector3, int>(verts.Length);

        for (int i = 0; i < verts.Length; i++)
        {
            var key = QuantizeVertex(verts[i]);
            // The first vertex at a quantized position keeps its exact position and UV. Later
            // duplicates map to it and their UVs are dropped. For example, x values 0.12344 and
            // 0.12341 both quantize to 0.1234.
            if (!dict.TryGetValue(key, out int idx))
            {
                idx = newVerts.Count;
                dict[key] = idx;
                newVerts.Add(verts[i]);
                newUVs?.Add(i < uvs.Length ? uvs[i] : Vector2.zero);
            }
            oldToNew[i] = idx;
        }

        var mesh = new Mesh();
        mesh.vertices = newVerts.ToArray();
        if (newUVs != null) mesh.uv = newUVs.ToArray();
        // The submesh count is kept so the renderer's material slots still line up.
        mesh.subMeshCount = source.subMeshCount;

        for (int sm = 0; sm < source.subMeshCount; sm++)
        {
            var tris = source.GetTriangles(sm);
            for (int i = 0; i < tris.Length; i++)
                tris[i] = oldToNew[tris[i]];
            mesh.SetTriangles(tris, sm);
        }

        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    // Snap to ~0.0001 unit grid so near-identical floats hash the same.
    static Vector3 QuantizeVertex(Vector3 v) => new(
        Mathf.Round(v.x * 10000f) / 10000f,
        Mathf.Round(v.y * 10000f) / 10000f,
        Mathf.Round(v.z * 10000f) / 10000f);

    // Hook for subclasses to capture/process children before MonoBehaviours are destroyed
    protected virtual void OnBeforeComponentsDestroyed(GameObject instance) { }

    public void DestroyHologram()
    {
        // Nothing spawned means nothing to free, and the spawn tracking is left as it is.
        if (lastHologram == null) return;

        Destroy(lastHologram);
        lastHologram = null;

        // Procedural meshes are owned by us — Unity won't free them through Destroy()
        foreach (var mesh in _weldedMeshes)
            Destroy(mesh);
        _weldedMeshes.Clear();

        myRenderers = null;

        _spawnedId = PropPrototypeId.None;
        _spawnedMask = 0;

        OnHologramDestroyed();
    }

    protected virtual void OnHologramDestroyed() { }

    // Swaps every material slot on every hologram renderer to the given material. Subclasses
    // choose the material (correct/wrong, or tri-state).
    protected void ApplyMaterial(Material material)
    {
        // Requires a spawned hologram, since myRenderers is null otherwise.
        foreach (var myRenderer in myRenderers)
        {
            var mats = new List<Material>();
            myRenderer.GetMaterials(mats);
            for (int i = 0; i < mats.Count; i++)
                mats[i] = material;
            myRenderer.SetMaterials(mats);
        }
    }
}
