/*
 * Rebuilds the SplineContainer's spline from the world positions of the points objects at most
 * once per 0.1 s of real time, replacing every knot with those from
 * SmoothCornerSplineTool.generate and lerping up vectors. Awake turns on the container and its
 * SplineExtrude.
 */
using UnityEngine;
using UnityEngine.Splines;
using System.Linq;

public class TestSplineScript : MonoBehaviour
{
    public GameObject[] points;
    public float off = 0.2f;
    public float cpOff = 0.1f;
    double lastUpdate;
    Mesh mesh;

    const bool useFastSpline = false;

    void Awake()
    {
        GetComponent<SplineContainer>().enabled = true;
        GetComponent<SplineExtrude>().enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        var time = Time.realtimeSinceStartupAsDouble;
        // realtimeSinceStartup ignores time scale, so the throttle keeps running while the game is
        // paused.
        if(time - lastUpdate < 0.1){ return; }
        lastUpdate = time;

        var knots = SmoothCornerSplineTool.generate(points.Select(o => o.transform.position).ToList(), off, cpOff, false);
        var container = GetComponent<SplineContainer>();
        var spline = container.Spline;
        spline.Clear();
        spline.UpVectorCalcType = UpVectorCalcType.Lerped;
        foreach(var point in knots)
        {
            spline.Add(point);
        }
    }
}
