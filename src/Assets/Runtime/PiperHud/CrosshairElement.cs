/*
 * Draws a HUD crosshair as a square UI Toolkit element that holds a centred sprite image, with an
 * optional circular progress ring drawn over it. Callers switch the sprite with SetStyle, which
 * maps each style to a Resources path and loads it through a static cache shared by every
 * instance. They drive the ring with SetProgress and ClearProgress. The square size sets the outer
 * element and the ring, while the image size sets only the inner image; both feed
 * RecalculateMargin, which centres the image inside the square.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class CrosshairElement : VisualElement
{
    /// <summary>
    /// PipeNotAllowed and PlaceNotAllowed share one path, but each is cached under its own key, so
    /// that asset is loaded once per style. A style missing from this table makes the indexer in
    /// LoadStyleSprite throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<CrosshairStyle, string> StylePaths = new Dictionary<CrosshairStyle, string>
    {
        { CrosshairStyle.Default, "Crosshairs/crosshair_default" },
        { CrosshairStyle.Interact, "Crosshairs/crosshair_interact" },
        { CrosshairStyle.DeconstructHold, "Crosshairs/crosshair_deconstruct_hold" },
        { CrosshairStyle.Collecting, "Crosshairs/crosshair_collecting" },
        { CrosshairStyle.PipeStart, "Crosshairs/crosshair_pipe_start" },
        { CrosshairStyle.PipeEdit, "Crosshairs/crosshair_pipe_edit" },
        { CrosshairStyle.PipePlace, "Crosshairs/crosshair_pipe_place" },
        { CrosshairStyle.PipeNotAllowed, "Crosshairs/crosshair_not_allowed" },
        { CrosshairStyle.PipeRemove, "Crosshairs/crosshair_pipe_remove" },
        { CrosshairStyle.PropPlace, "Crosshairs/crosshair_prop_place" },
        { CrosshairStyle.PropRemove, "Crosshairs/crosshair_prop_remove" },
        { CrosshairStyle.PlaceNotAllowed, "Crosshairs/crosshair_not_allowed" },
        { CrosshairStyle.AddPart, "Crosshairs/crosshair_add_part" },
    };

    /// <summary>
    /// Static, so it is shared across every crosshair instance. It also stores null results, so a
    /// missing asset is not searched for again.
    /// </summary>
    private static readonly Dictionary<CrosshairStyle, Sprite> SpriteCache = new Dictionary<CrosshairStyle, Sprite>();

    public float squareSize
    {
        get => _squareSize;
        // Resizes the ring together with the outer square so the ring keeps covering the whole
        // element.
        set
        {
            _squareSize = value;
            style.width = value;
            style.height = value;
            _progressRing.style.width = value;
            _progressRing.style.height = value;
            RecalculateMargin();
        }
    }

    public float imageSize
    {
        get => _imageSize;
        set
        {
            _imageSize = value;
            RecalculateMargin();
        }
    }

    public Sprite sprite
    {
        set => imageEl.style.backgroundImage = new StyleBackground(value);
    }

    private VisualElement imageEl;
    private CircularProgress _progressRing;
    private float _squareSize = 256f;
    private float _imageSize = 64f;
    private CrosshairStyle _currentStyle = CrosshairStyle.Default;

    public CrosshairElement()
    {
        style.width = _squareSize;
        style.height = _squareSize;

        imageEl = new VisualElement { name = "crosshair-image" };
        Add(imageEl);

        _progressRing = new CircularProgress();
        _progressRing.style.width = _squareSize;
        _progressRing.style.height = _squareSize;
        // The ring starts hidden until SetProgress shows it.
        _progressRing.style.display = DisplayStyle.None;
        Add(_progressRing);

        // The default image is set directly here because _currentStyle already starts as Default,
        // so SetStyle(Default) would return early.
        var defaultSprite = LoadStyleSprite(CrosshairStyle.Default);
        if (defaultSprite != null)
        {
            imageEl.style.backgroundImage = new StyleBackground(defaultSprite);
        }

        RecalculateMargin();
    }

    public new class UxmlFactory : UxmlFactory<CrosshairElement> {}

    public void SetStyle(CrosshairStyle style)
    {
        // Repeated calls with the current style return here, so calling it often costs only a
        // comparison.
        if (style == _currentStyle) return;
        _currentStyle = style;

        var sprite = LoadStyleSprite(style);
        if (sprite == null) return;

        imageEl.style.backgroundImage = new StyleBackground(sprite);
    }

    public void SetProgress(float progress)
    {
        // Shows the ring on every call. The value is a fraction where 1 draws a full circle, as
        // traced in Draw.
        _progressRing.style.display = DisplayStyle.Flex;
        _progressRing.progress = progress;
    }

    public void ClearProgress()
    {
        _progressRing.style.display = DisplayStyle.None;
    }

    private void RecalculateMargin()
    {
        // Equal margins on all four sides centre the image. With the defaults this is (256 - 64) /
        // 2 = 96; an image larger than the square gives a negative margin.
        float margin = (_squareSize - _imageSize) / 2f;
        imageEl.style.width = _imageSize;
        imageEl.style.height = _imageSize;
        imageEl.style.marginTop = margin;
        imageEl.style.marginBottom = margin;
        imageEl.style.marginLeft = margin;
        imageEl.style.marginRight = margin;
    }

    private static Sprite LoadStyleSprite(CrosshairStyle style)
    {
        if (SpriteCache.TryGetValue(style, out var cached))
            return cached;

        var sprite = Resources.Load<Sprite>(StylePaths[style]);
        SpriteCache[style] = sprite;
        return sprite;
    }

    private class CircularProgress : VisualElement
    {
        private float _progress;

        public float progress
        {
            get => _progress;
            set
            {
                _progress = value;
                MarkDirtyRepaint();
            }
        }

        public CircularProgress()
        {
            generateVisualContent += Draw;
            // Absolute positioning at the top-left stacks the ring over the image instead of
            // placing it after the image in the layout.
            style.position = Position.Absolute;
            style.left = 0;
            style.top = 0;
        }

        private void Draw(MeshGenerationContext ctx)
        {
            float width = resolvedStyle.width;
            float height = resolvedStyle.height;
            // Skips drawing until layout has resolved a non-zero size.
            if (width <= 0f || height <= 0f) return;

            var painter = ctx.painter2D;
            var center = new Vector2(width / 2f, height / 2f);
            float stroke = 8f;
            // For the default 256 square the radius is 256 / 8 - 8 = 24.
            float radius = Mathf.Min(width, height) / 8f - stroke;

            painter.lineWidth = stroke;
            painter.lineCap = LineCap.Round;

            // Progress at or below 0.001 draws nothing.
            if (_progress > 0.001f)
            {
                painter.strokeColor = new Color(1f, 0.41960785f, 0.35686275f, 0.9f);
                painter.BeginPath();
                // The arc starts at -90 degrees, which is the top of the circle on UI Toolkit's
                // downward y axis, and sweeps clockwise by 360 times progress. For example, 0.25
                // ends at 0 degrees, a quarter turn to the right.
                painter.Arc(center, radius, -90f, -90f + 360f * _progress, ArcDirection.Clockwise);
                painter.Stroke();
            }
        }
    }
}
