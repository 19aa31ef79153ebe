// Which points of a ScannerPointsBatch a frame draws and uploads, in points: the settled half that the prebake has
// filled last, the slice of the other half it wrote this frame (uploaded now, drawn once that half is full), and the
// ring of live points.
public struct ScannerDrawRanges
{
    public int settledStart;
    public int settledCount;
    public int dirtyStart;
    public int dirtyCount;
    public int liveStart;
    public int liveCount;
}
