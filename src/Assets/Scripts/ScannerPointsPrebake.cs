using System;
using System.Collections.Generic;
using UnityEngine;

// Pipe vision's settled scanner points. startBake (F9) bakes the level's scanned surfaces a few rays at a time
// (bakeStep, every frame): rays from a grid of origins over the scanned colliders, keeping one point per small voxel,
// filed in cells of space. stepFill copies the baked points around the camera into a ScannerPointsBatch's two settled
// halves by turns: while one half is drawn the other is filled a slice per frame, then they swap. When more points are
// near than a half holds, every n-th is taken.
public class ScannerPointsPrebake : IDisposable
{
    private const int ScanLayerMask = Constants.LAYER_TERRAIN; // the layer that the live rays scan too
    private const float OriginSpacing = 8f;
    private const int RaysPerOrigin = 256;
    private const int OriginsPerStep = 4;
    private const float RayDistance = 100f;
    private const float VoxelSize = 0.2f;
    private const float CellSize = 10f;
    private const float FillRadius = 100f;
    private const float RefillDistance = 10f; // how far the camera moves before the points around it are gathered again
    private const int FillPointsPerStep = 50000;

    // points with the floor flag packed into x, as the batch holds them
    private readonly Dictionary<(int x, int y, int z), List<Vector3>> cells = new Dictionary<(int x, int y, int z), List<Vector3>>();
    private readonly HashSet<(int x, int y, int z)> voxels = new HashSet<(int x, int y, int z)>();
    private readonly RaycastHit[] hits = new RaycastHit[64];
    private readonly Vector3[] directions = evenDirections(RaysPerOrigin);
    private List<Vector3> origins = new List<Vector3>();
    private int nextOrigin;
    private int bakeVersion; // changes with the baked points

    public bool baking { get; private set; }

    private int frontHalf; // the settled half being drawn
    private int settledCount;
    private List<List<Vector3>> fillCells; // the cells being copied into the other half; null between fills
    private int fillCell;
    private int fillPoint;
    private int fillStride;
    private int fillWritten;
    private int wantedCount;
    private Vector3 lastFillCentre;
    private int lastFillVersion = -1;

    public void startBake()
    {
        var bounds = new Bounds();
        bool found = false;
        foreach (var collider in UnityEngine.Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
        {
            // Skips colliders whose layer bit isn't in the mask.
            if ((1 << collider.gameObject.layer & ScanLayerMask) == 0) continue;
            // The first collider's bounds replace the default Bounds, so the world origin isn't
            // pulled into the box.
            if (found) bounds.Encapsulate(collider.bounds);
            else bounds = collider.bounds;
            found = true;
        }

        // about OriginSpacing apart, centred in the bounds so that none sits on their faces
        origins = new List<Vector3>();
        if (found)
        {
            Vector3 size = bounds.size;
            // At least one origin per axis, so a flat level still gets a row. Size 20 gives
            // ceil(2.5) = 3 origins, at 1/6, 3/6 and 5/6 of the width, 6.67 apart.
            int nx = Math.Max(1, Mathf.CeilToInt(size.x / OriginSpacing));
            int ny = Math.Max(1, Mathf.CeilToInt(size.y / OriginSpacing));
            int nz = Math.Max(1, Mathf.CeilToInt(size.z / OriginSpacing));
            for (int x = 0; x < nx; x++)
            for (int y = 0; y < ny; y++)
            for (int z = 0; z < nz; z++)
                origins.Add(bounds.min + Vector3.Scale(size, new Vector3((x + 0.5f) / nx, (y + 0.5f) / ny, (z + 0.5f) / nz)));
        }

        cells.Clear();
        voxels.Clear();
        nextOrigin = 0;
        // Bumped even when no point is added, so the next stepFill refills from the cleared cells.
        bakeVersion++;
        // Drops a fill still copying lists from the previous bake.
        fillCells = null;
        baking = true;
    }

    public void bakeStep()
    {
        if (!baking) return;

        // At most 4 origins × 256 rays = 1024 raycasts per frame.
        for (int n = 0; n < OriginsPerStep && nextOrigin < origins.Count; n++, nextOrigin++)
        {
            foreach (var direction in directions)
            {
                // All hits along the ray count, not just the first, so surfaces behind others are
                // scanned too. Hits past the 64 that `hits` holds are dropped.
                int count = Physics.RaycastNonAlloc(new Ray(origins[nextOrigin], direction), hits, RayDistance, ScanLayerMask);
                for (int i = 0; i < count; i++)
                    addPoint(hits[i].point, ScannerPointsBatch.isFloorNormal(hits[i].normal));
            }
        }

        // Also true with no origins, so such a bake ends on its first step.
        if (nextOrigin >= origins.Count)
        {
            baking = false;
            Debug.Log($"scanner Points Prebake done: {voxels.Count} points from {origins.Count} origins");
        }
    }

    private void addPoint(Vector3 point, bool floor)
    {
        // The first hit in each 0.2 voxel wins. Later hits there, with their floor flags, are
        // dropped.
        if (!voxels.Add(key(point, VoxelSize))) return;

        var cellKey = key(point, CellSize);
        if (!cells.TryGetValue(cellKey, out var cell))
        {
            cell = new List<Vector3>();
            cells[cellKey] = cell;
        }
        cell.Add(new Vector3(ScannerPointsBatch.packFloor(point.x, floor), point.y, point.z));
        // Any new point makes the next finished fill start again, so the drawn points follow a
        // running bake.
        bakeVersion++;
    }

    // Goes on filling the half that isn't drawn (starting a fill when the bake changed or the camera moved away from
    // the last one), and says what to upload and draw. wanted: the baked points near the camera at the last fill.
    public unsafe ScannerDrawRanges stepFill(Vector3 cameraPosition, float* points, int halfCapacity, out int wanted)
    {
        var ranges = new ScannerDrawRanges();

        // A new fill starts only once the last one is done, so a swap always shows a complete set.
        if (fillCells == null && (lastFillVersion != bakeVersion
                                  || (cameraPosition - lastFillCentre).sqrMagnitude > RefillDistance * RefillDistance))
        {
            beginFill(cameraPosition, halfCapacity);
        }

        if (fillCells != null)
        {
            int backStart = (1 - frontHalf) * halfCapacity;
            int writtenBefore = fillWritten;
            // The budget counts steps, including skipped points and cell changes, not only written
            // points.
            for (int budget = FillPointsPerStep; budget > 0 && fillCell < fillCells.Count; budget--)
            {
                var cell = fillCells[fillCell];
                // Once the half is full, the remaining cells are passed over at one step each.
                if (fillPoint >= cell.Count || fillWritten >= halfCapacity)
                {
                    fillCell++;
                    fillPoint = 0;
                    continue;
                }

                int index = fillPoint++;
                // The stride counts within each cell.
                if (index % fillStride != 0) continue;

                Vector3 p = cell[index];
                // Three floats per point. The back half starts halfCapacity points from the front
                // one.
                float* dst = points + (backStart + fillWritten) * 3;
                dst[0] = p.x;
                dst[1] = p.y;
                dst[2] = p.z;
                fillWritten++;
            }

            // Only what this call wrote is marked for upload.
            ranges.dirtyStart = backStart + writtenBefore;
            ranges.dirtyCount = fillWritten - writtenBefore;

            if (fillCell >= fillCells.Count)
            {
                frontHalf = 1 - frontHalf;
                settledCount = fillWritten;
                fillCells = null;
            }
        }

        ranges.settledStart = frontHalf * halfCapacity;
        ranges.settledCount = settledCount;
        wanted = wantedCount;
        return ranges;
    }

    private void beginFill(Vector3 centre, int halfCapacity)
    {
        fillCells = new List<List<Vector3>>();
        wantedCount = 0;
        foreach (var pair in cells)
        {
            // Cell key 2 has its centre at 2.5 × 10 = 25. Points in a cell may lie up to about 8.7
            // beyond FillRadius.
            var cellCentre = new Vector3(pair.Key.x + 0.5f, pair.Key.y + 0.5f, pair.Key.z + 0.5f) * CellSize;
            if ((cellCentre - centre).sqrMagnitude > FillRadius * FillRadius) continue;
            fillCells.Add(pair.Value);
            wantedCount += pair.Value.Count;
        }

        // Rounds up so the stride never overfills the half. Wanted 250000 with a half of 100000
        // gives stride 3, about 83000 points.
        fillStride = Math.Max(1, (wantedCount + halfCapacity - 1) / halfCapacity);
        fillCell = 0;
        fillPoint = 0;
        fillWritten = 0;
        lastFillCentre = centre;
        lastFillVersion = bakeVersion;
    }

    /// <summary>
    /// Floors, so -0.1 at size 0.2 falls in key -1, not 0.
    /// </summary>
    private static (int x, int y, int z) key(Vector3 point, float size) =>
        (Mathf.FloorToInt(point.x / size), Mathf.FloorToInt(point.y / size), Mathf.FloorToInt(point.z / size));

    // Evenly spread unit vectors (a Fibonacci sphere), so that every bake casts the same rays.
    private static Vector3[] evenDirections(int count)
    {
        var result = new Vector3[count];
        float goldenAngle = Mathf.PI * (3f - Mathf.Sqrt(5f));
        for (int i = 0; i < count; i++)
        {
            // y runs from near 1 to near -1 in equal steps, offset by half a step so no ray points
            // straight at a pole.
            float y = 1f - 2f * (i + 0.5f) / count;
            float r = Mathf.Sqrt(1f - y * y);
            result[i] = new Vector3(Mathf.Cos(goldenAngle * i) * r, y, Mathf.Sin(goldenAngle * i) * r);
        }
        return result;
    }

    public void Dispose()
    {
        baking = false;
        fillCells = null;
        cells.Clear();
        voxels.Clear();
    }
}
