/*
 * Draws a per-sector bar chart of access levels. For each listed sector, BuildScreen creates a
 * column of maxLevelShown segments, a lock icon at the goal height and a tinted hex with the
 * sector's initial, and stores the segment and lock views by sector. Each frame, UpdateScreen
 * scans access-server props for partial progress. It fills segments below the sector's level and
 * fills the current one by the server's completion. While that server runs, filled segments switch
 * to an animated band gradient. The lock opens once the level reaches goalLevel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public unsafe class SectorAccessLevelsScreen : ScreenController {

    public int goalLevel = 4;
    public int maxLevelShown = 7;
    public List<SectorId> sectors = new List<SectorId>();

    /// <summary>
    /// Vector padlock. Draw runs whenever UI Toolkit regenerates the element's mesh, and the setter
    /// asks for a repaint only when the value actually changes.
    /// </summary>
    private class LockIcon : VisualElement {
        bool _unlocked;

        public bool Unlocked {
            get => _unlocked;
            set {
                if (_unlocked == value) return;
                _unlocked = value;
                MarkDirtyRepaint();
            }
        }

        public LockIcon() {
            generateVisualContent += Draw;
        }

        void Draw(MeshGenerationContext ctx) {
            float w = resolvedStyle.width;
            float h = resolvedStyle.height;
            // Nothing is drawn until layout has given the element a size.
            if (w <= 0f || h <= 0f) return;

            Painter2D p = ctx.painter2D;
            p.strokeColor = LockIconColor;
            p.fillColor = LockIconColor;
            // Stroke width scales with the icon but never drops under 1.5, e.g. 2.4 for a 20-wide
            // icon.
            p.lineWidth = Mathf.Max(1.5f, w * 0.12f);
            p.lineCap = LineCap.Round;

            // Shackle: a top-open arc. When not unlocked the shackle is shut (both
            // ends on the rect); once unlocked it pivots open by ~20 degrees with its right
            // end lifted off the rect.
            float arcRadius = w * 0.27f;
            // For a locked 20 by 20 icon: radius 5.4 around (10, 8), so the arc runs from (4.6, 8)
            // over the top to (15.4, 8), with y growing downward.
            Vector2 arcCenter = _unlocked
                ? new Vector2(w * 0.64f, h * 0.22f)
                : new Vector2(w * 0.5f, h * 0.4f);
            float arcStart = _unlocked ? 160f : 180f;
            float arcEnd = _unlocked ? 340f : 360f;

            p.BeginPath();
            p.Arc(arcCenter, arcRadius, arcStart, arcEnd);
            p.Stroke();

            // Body is 80% of the width, centred, and half the height starting at 46%: x 2 to 18
            // and y 9.2 to 19.2 for a 20 by 20 icon.
            float bodyW = w * 0.8f;
            float bodyH = h * 0.5f;
            float bodyX = (w - bodyW) * 0.5f;
            float bodyY = h * 0.46f;

            p.BeginPath();
            p.MoveTo(new Vector2(bodyX, bodyY));
            p.LineTo(new Vector2(bodyX + bodyW, bodyY));
            p.LineTo(new Vector2(bodyX + bodyW, bodyY + bodyH));
            p.LineTo(new Vector2(bodyX, bodyY + bodyH));
            p.ClosePath();
            p.Fill();
        }
    }

    /// <summary>
    /// Handles kept so UpdateScreen can resize the fill and swap between solid and gradient without
    /// querying the tree.
    /// </summary>
    private class SegmentViews {
        public VisualElement fillWrapper;
        public VisualElement solid;
        public VisualElement gradient;
        public VisualElement[] bands;
    }

    /// <summary>
    /// List index equals the level, with 0 at the bottom.
    /// </summary>
    readonly Dictionary<SectorId, List<SegmentViews>> _segments = new Dictionary<SectorId, List<SegmentViews>>();
    readonly Dictionary<SectorId, LockIcon> _lockIcons = new Dictionary<SectorId, LockIcon>();

    const int GRADIENT_BAND_COUNT = 6;
    static VectorImage _hexImage;

    struct ServerProgress {
        public float partial;
        public bool progressing;
    }

    /// <summary>
    /// Rebuilt every frame. A sector with no allocated access server is absent and reads as partial
    /// 0, not progressing.
    /// </summary>
    readonly Dictionary<SectorId, ServerProgress> _serverProgressBySector = new Dictionary<SectorId, ServerProgress>();

    protected override void BuildScreen(string screenName = "") {
        base.BuildScreen("sector.levels");

        VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("sector-levels-content");

        VisualElement stage = new VisualElement();
        stage.AddToClassList("sector-levels-stage");
        content.Add(stage);

        VisualElement columnsRow = new VisualElement();
        columnsRow.AddToClassList("sector-levels-columns");
        stage.Add(columnsRow);

        // Lock height as a fraction of the column: goalLevel 4 of 7 gives about 57%. A zero level
        // count gives 0.
        float goalFraction = maxLevelShown > 0
            ? Mathf.Clamp01((float)goalLevel / maxLevelShown)
            : 0f;

        // Cleared so that a rebuild keeps no entries from an earlier sectors list.
        _segments.Clear();
        _lockIcons.Clear();

        foreach (SectorId sector in sectors) {
            Color color = GetSectorColor(sector);

            VisualElement column = new VisualElement();
            column.AddToClassList("sector-levels-column");
            columnsRow.Add(column);

            VisualElement stack = new VisualElement();
            stack.AddToClassList("sector-levels-stack");
            column.Add(stack);

            var views = new List<SegmentViews>();
            // Built from the highest level down, so the top level is the stack's first child.
            for (int level = maxLevelShown - 1; level >= 0; level--) {
                VisualElement seg = new VisualElement();
                seg.AddToClassList("sector-level-segment");
                stack.Add(seg);

                VisualElement fillWrapper = new VisualElement();
                fillWrapper.AddToClassList("sector-level-segment-fill");
                seg.Add(fillWrapper);

                VisualElement solid = new VisualElement();
                solid.AddToClassList("sector-level-segment-fill-solid");
                solid.style.backgroundColor = color;
                fillWrapper.Add(solid);

                VisualElement gradient = new VisualElement();
                gradient.AddToClassList("sector-level-segment-fill-gradient");
                gradient.style.display = DisplayStyle.None;
                fillWrapper.Add(gradient);

                var bands = new VisualElement[GRADIENT_BAND_COUNT];
                for (int i = 0; i < GRADIENT_BAND_COUNT; i++) {
                    var band = new VisualElement();
                    band.AddToClassList("sector-level-segment-band");
                    gradient.Add(band);
                    bands[i] = band;
                }

                views.Add(new SegmentViews {
                    fillWrapper = fillWrapper,
                    solid = solid,
                    gradient = gradient,
                    bands = bands
                });
            }
            // Reversed so the list index matches the level number that UpdateScreen uses.
            views.Reverse();
            _segments[sector] = views;

            // Lock icon, positioned at the goal level
            VisualElement lockWrap = new VisualElement();
            lockWrap.AddToClassList("sector-levels-lock-wrap");
            lockWrap.style.bottom = new StyleLength(new Length(goalFraction * 100f, LengthUnit.Percent));
            stack.Add(lockWrap);

            var lock_ = new LockIcon();
            lock_.AddToClassList("sector-levels-lock-icon");
            lockWrap.Add(lock_);
            _lockIcons[sector] = lock_;

            // Hex beneath the column, tinted in the sector's colour
            VisualElement hex = new VisualElement();
            hex.AddToClassList("sector-levels-hex");
            hex.style.backgroundImage = new StyleBackground(LoadHex());
            hex.style.unityBackgroundImageTintColor = color;
            column.Add(hex);

            // The hex label is the first character of the sector's name.
            Label letter = new Label(Constants.sectorNames[(int)sector].Substring(0, 1));
            letter.AddToClassList("sector-levels-hex-label");
            hex.Add(letter);
        }

        Label heading = new Label("NEXUS ACCESS PROGRESS");
        heading.AddToClassList("sector-levels-heading");
        content.Add(heading);
    }

    protected override void UpdateScreen() {
        base.UpdateScreen();
        World world = PiperMain.p.game.world;

        UpdateServerProgress(world);

        foreach (SectorId sector in sectors) {
            int accessLevel = world.getSectorAccessLevel(sector);
            bool hasServer = _serverProgressBySector.TryGetValue(sector, out ServerProgress server);
            float partial = hasServer ? server.partial : 0f;
            Color color = GetSectorColor(sector);
            Color highlight = Color.Lerp(color, Color.white, 0.6f);

            _lockIcons[sector].Unlocked = accessLevel >= goalLevel;

            var views = _segments[sector];
            for (int level = 0; level < views.Count; level++) {
                var view = views[level];

                // Levels below the access level are full, the current level shows the server's
                // partial and higher levels are empty. For example, level 2 with partial 0.4 gives
                // full, full, 40%, then empty.
                float fillFraction = level < accessLevel ? 1f : level == accessLevel ? partial : 0f;
                view.fillWrapper.style.height = new StyleLength(new Length(fillFraction * 100f, LengthUnit.Percent));

                // Every non-empty segment animates while the sector's server runs, not just the
                // partial one.
                bool isProgressing = fillFraction > 0f && hasServer && server.progressing;
                view.solid.style.display = isProgressing ? DisplayStyle.None : DisplayStyle.Flex;
                view.gradient.style.display = isProgressing ? DisplayStyle.Flex : DisplayStyle.None;

                if (isProgressing) {
                    const float gradientSpeed = 2.2f;
                    for (int i = 0; i < view.bands.Length; i++) {
                        // The phase swings between 0 and 1, and each band lags the previous one by
                        // 0.5 radians, so the highlight ripples across the bands.
                        float phase = 0.5f + 0.5f * Mathf.Sin(Time.time * gradientSpeed - i * 0.5f);
                        view.bands[i].style.backgroundColor =
                            Color.Lerp(color, highlight, phase);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks every slab slot and skips unallocated slots, props that are not access servers, and
    /// sectors not shown. If a sector has several servers, the last one scanned wins.
    /// </summary>
    private void UpdateServerProgress(World world) {
        _serverProgressBySector.Clear();
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.AccessServer) continue;
            SectorId sector = prop->data.accessServer.sector;
            if (!_segments.ContainsKey(sector)) continue;
            _serverProgressBySector[sector] = new ServerProgress {
                partial = Mathf.Clamp01(PropLogic.GetAccessServerCompletion(world, prop)),
                progressing = !PropLogic.IsAccessServerHalted(world, prop)
            };
        }
    }

    private static Color GetSectorColor(SectorId sector) {
        // Sectors missing from the colour table are drawn grey.
        return Constants.sectorColors.TryGetValue(sector, out Color color) ? color : Color.gray;
    }

    private static readonly Color LockIconColor = new Color(0.349f, 0.651f, 0.949f);

    private static VectorImage LoadHex() {
        // Loaded on first use and cached in a static shared by all instances.
        return _hexImage ??= Resources.Load<VectorImage>("Icons/sector_hex");
    }
}
