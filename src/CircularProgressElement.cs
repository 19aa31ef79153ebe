/*
 * Draws a progress ring with Painter2D: a full dark-green track, then a lime arc for the filled
 * part. Setting progress requests a repaint, and Draw reads the resolved size and returns early if
 * it is not yet laid out.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CircularProgressElement : VisualElement
{
    private static readonly Color TrackColor = new Color(0f, 0.25f, 0f);
    private static readonly Color FillColor = new Color(0.678f, 1f, 0f);

    /// <summary>
    /// Used as a fraction of the full circle: 0.25 sweeps 90 degrees and 1 draws a whole ring.
    /// </summary>
    private float _progress;
    public float progress
    {
        get { return _progress; }
        set
        {
            _progress = value;
            MarkDirtyRepaint();
        }
    }

    public CircularProgressElement()
    {
        generateVisualContent += Draw;
    }

    private void Draw(MeshGenerationContext ctx)
    {
        float w = resolvedStyle.width;
        float h = resolvedStyle.height;
        if (w <= 0f || h <= 0f)
        {
            return;
        }

        Painter2D painter = ctx.painter2D;
        Vector2 center = new Vector2(w / 2f, h / 2f);
        float thickness = 8f;
        // The radius is inset by the whole thickness: a 100 by 80 element gives 80 / 2 - 8 = 32.
        float radius = Mathf.Min(w, h) / 2f - thickness;

        painter.lineWidth = thickness;
        painter.lineCap = LineCap.Round;

        painter.strokeColor = TrackColor;
        painter.BeginPath();
        painter.Arc(center, radius, Angle.Degrees(0f), Angle.Degrees(360f));
        painter.Stroke();

        // The fill starts at -90 degrees, the top, and progress at or below 0.001 draws no fill at
        // all.
        if (_progress > 0.001f)
        {
            painter.strokeColor = FillColor;
            painter.BeginPath();
            painter.Arc(center, radius, Angle.Degrees(-90f), Angle.Degrees(-90f + 360f * _progress));
            painter.Stroke();
        }
    }
}
