/*
 * A horizontal compass strip that shows four lettered headings and an optional substrate marker
 * across a 180-degree window centred on the player's yaw. Each UpdateElement call turns each
 * heading's signed angle from the yaw into a horizontal position and fades it toward the edges,
 * hiding anything 90 degrees or more away. Positions use the resolved width, so they are only
 * correct after layout. The centre line is built once from ten styled segments.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CompassElement : VisualElement
{
    /// <summary>
    /// Half of this span, 90 degrees, maps to each edge of the strip.
    /// </summary>
    private const float VisibleDegrees = 180f;

    private static readonly (string label, float angle)[] Directions =
    {
        ("F", 0f), ("S", 90f), ("A", 180f), ("P", 270f),
    };

    private readonly Label[] _dirLabels;
    private readonly Label _substrateMarker;

    /// <summary>
    /// The point the marker tracks; only x and z enter the bearing.
    /// </summary>
    private Vector3 SubstrateMakerPosition = new Vector3(-106, 0, 81);

    public CompassElement()
    {
        AddToClassList("compass");
        // Hidden overflow clips any label placed past either edge.
        style.overflow = Overflow.Hidden;
        style.position = Position.Relative;

        _dirLabels = new Label[Directions.Length];
        for (int i = 0; i < Directions.Length; i++)
        {
            var label = new Label { text = Directions[i].label };
            label.AddToClassList("compass-dir");
            label.style.position = Position.Absolute;
            Add(label);
            _dirLabels[i] = label;
        }

        _substrateMarker = new Label { text = "*" };
        _substrateMarker.AddToClassList("compass-marker");
        _substrateMarker.style.position = Position.Absolute;
        _substrateMarker.style.display = DisplayStyle.None;
        Add(_substrateMarker);

        // Centre reference line drawn with nested elements.
        var line = new VisualElement();
        line.AddToClassList("compass-line");
        int[] segmentLevels = { 1, 2, 3, 4, 5, 5, 4, 3, 2, 1 };
        foreach (int level in segmentLevels)
        {
            var seg = new VisualElement();
            seg.AddToClassList("compass-line-seg");
            seg.AddToClassList($"compass-line-seg-{level}");
            line.Add(seg);
        }
        Add(line);
    }

    public void UpdateElement(Transform playerTransform, bool showSubstrate)
    {
        float yaw = playerTransform.eulerAngles.y;
        float halfWidth = resolvedStyle.width / 2f;

        for (int i = 0; i < Directions.Length; i++)
        {
            // DeltaAngle returns the signed shortest difference in -180 to 180, so a yaw of 350
            // and a heading of 0 give +10, to the right of centre.
            float offset = Mathf.DeltaAngle(yaw, Directions[i].angle);
            float norm = Mathf.Abs(offset) / (VisibleDegrees / 2f);
            bool visible = norm < 1f;

            _dirLabels[i].style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            if (!visible)
                continue;

            // With a width of 200 and an offset of 45, left is 100 + 0.5 * 100 = 150 and opacity
            // is 1 - 0.5 * 0.85 = 0.575; opacity falls from 1 at the centre to just above 0.15 at
            // the edges.
            _dirLabels[i].style.left = halfWidth + (offset / (VisibleDegrees / 2f)) * halfWidth;
            _dirLabels[i].style.opacity = 1f - norm * 0.85f;
        }

        if (showSubstrate)
        {
            Vector3 toSubstrate = SubstrateMakerPosition - playerTransform.position;
            // Atan2(x, z) measures clockwise from +z, the same convention as Unity's yaw about y,
            // and negative results are moved into 0 to 360.
            float bearing = Mathf.Atan2(toSubstrate.x, toSubstrate.z) * Mathf.Rad2Deg;
            if (bearing < 0f)
                bearing += 360f;

            float offset = Mathf.DeltaAngle(yaw, bearing);
            float norm = Mathf.Abs(offset) / (VisibleDegrees / 2f);
            bool visible = norm < 1f;

            _substrateMarker.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            if (visible)
            {
                _substrateMarker.style.left = halfWidth + (offset / (VisibleDegrees / 2f)) * halfWidth;
                _substrateMarker.style.opacity = 1f - norm * 0.85f;
            }
        }
        else
        {
            _substrateMarker.style.display = DisplayStyle.None;
        }
    }

    public new class UxmlFactory : UxmlFactory<CompassElement, UxmlTraits> { }
}
