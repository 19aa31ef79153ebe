using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

/// <summary>
/// Point data for one scanner batch: a settled region plus a ring of live points after it, kept
/// in native memory and uploaded to a GPU buffer of three floats per point.
/// </summary>
public class ScannerPointsBatch : IDisposable
{
    /// <summary>Settled points in one half.</summary>
    public const int POINTS_COUNT = 300000;

    /// <summary>
    /// Settled points form two halves of POINTS_COUNT each.
    /// </summary>
    private const int HALF_COUNT = 2;

    /// <summary>Live points kept at once; the oldest is replaced once the ring is full.</summary>
    public const int LIVE_POINTS_COUNT = 60000;

    /// <summary>Point index where the live region starts.</summary>
    public const int LIVE_START = POINTS_COUNT * HALF_COUNT;

    /// <summary>Settled plus live points.</summary>
    private const int TOTAL_COUNT = LIVE_START + LIVE_POINTS_COUNT;

    /// <summary>
    /// Layout is settled points 0..599999, then live points 600000..659999, three floats each:
    /// 660000 * 3 = 1980000 floats. The memory is uninitialised, so only written ranges hold
    /// meaningful data.
    /// </summary>
    private readonly NativeArray<float> pointsNative = new(TOTAL_COUNT * 3, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

    private GraphicsBuffer perInstanceBuffer;

    private int liveHead;
    private int liveFilled;
    public unsafe float* points => (float*)pointsNative.GetUnsafePtr();

    public GraphicsBuffer pointsBuffer => perInstanceBuffer;

    public ScannerPointsBatch()
    {
        // The count is in floats, not points, with a 4-byte stride, matching the flat native
        // array.
        perInstanceBuffer = new GraphicsBuffer(
            GraphicsBuffer.Target.Structured,
            TOTAL_COUNT * 3,
            Marshal.SizeOf(typeof(float)));
    }

    /// <summary>True when a normal points up, i.e. the point it was scanned on is floor.</summary>
    public static bool isFloorNormal(Vector3 normal) => normal.y > 0.8f;

    /// <summary>Packs a floor flag into the lowest bit of a point component.</summary>
    public static float packFloor(float x, bool floor) =>
        BitConverter.Int32BitsToSingle(BitConverter.SingleToInt32Bits(x) & ~1 | (floor ? 1 : 0));

    /// <summary>Adds a scanned point to the ring, replacing the oldest once it is full.</summary>
    public unsafe void addLivePoint(Vector3 point, bool floor)
    {
        // liveHead is the slot of the next write, which is the oldest point once the ring is full.
        var p = points + (LIVE_START + liveHead) * 3;
        p[0] = packFloor(point.x, floor);
        p[1] = point.y;
        p[2] = point.z;
        // After 60000 writes liveHead wraps to 0 while liveFilled stays capped at 60000.
        liveHead = (liveHead + 1) % LIVE_POINTS_COUNT;
        liveFilled = Math.Min(liveFilled + 1, LIVE_POINTS_COUNT);
    }

    /// <summary>Uploads the dirty range and the live points.</summary>
    public void uploadDirty(ScannerDrawRanges ranges)
    {
        if (ranges.dirtyCount > 0)
            perInstanceBuffer.SetData(pointsNative, ranges.dirtyStart * 3, ranges.dirtyStart * 3, ranges.dirtyCount * 3);
        if (liveFilled > 0)
            perInstanceBuffer.SetData(pointsNative, LIVE_START * 3, LIVE_START * 3, liveFilled * 3);
    }

    /// <summary>Fills the live part of the given ranges.</summary>
    public ScannerDrawRanges withLiveRange(ScannerDrawRanges ranges)
    {
        ranges.liveStart = LIVE_START;
        // The count is the filled size, not the head, so once wrapped the drawn order no longer
        // follows age.
        ranges.liveCount = liveFilled;
        return ranges;
    }

    public void Dispose()
    {
        perInstanceBuffer.Dispose();
        pointsNative.Dispose();
    }
}
