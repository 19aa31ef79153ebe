/*
 * Shows a translucent debug panel with a title line, a section of network rows and a
 * shadow-request line. These are set either all at once through SetPreview, or piece by piece from
 * a camera and a network manager. updateFromNetwork picks the rows by the runtime type of the
 * manager: one row per client on a server, a single row on a client, and none otherwise. It grows
 * or shrinks the row labels in place rather than rebuilding them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UIElements;

public class DebugHudPanelElement : VisualElement
{
    /// <summary>
    /// Asks the OS for the first of these monospace families it has, at size 12, so the columns
    /// padded by the format strings below line up.
    /// </summary>
    static readonly Font monoFont = Font.CreateDynamicFontFromOSFont(
        new[] { "Consolas", "Courier New", "Menlo", "Monaco", "DejaVu Sans Mono",
            "Liberation Mono", "monospace" },
        12);

    private readonly Label titleLabel;
    private readonly VisualElement netSection;
    private readonly Label shadowLabel;

    /// <summary>
    /// Hides the base visible property. This one toggles display, so a hidden panel also gives up
    /// its layout space, and updateFromNetwork skips all work while it is false.
    /// </summary>
    public new bool visible
    {
        get => _visible;
        set
        {
            _visible = value;
            style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
    private bool _visible = true;

    public DebugHudPanelElement()
    {
        style.backgroundColor = new StyleColor(new Color(0f, 0f, 0f, 0.5f));
        style.paddingLeft = 6;
        style.paddingRight = 6;
        style.paddingTop = 4;
        style.paddingBottom = 4;
        style.alignSelf = Align.FlexStart;

        if (monoFont != null)
            style.unityFontDefinition = new StyleFontDefinition(FontDefinition.FromFont(monoFont));

        titleLabel = new Label();
        Add(titleLabel);

        netSection = new VisualElement();
        Add(netSection);

        shadowLabel = new Label();
        Add(shadowLabel);
    }

    public void SetPreview(string title, string net, string shadow)
    {
        titleLabel.text = title;
        syncPreviewRows(net);
        shadowLabel.text = shadow;
    }

    private void syncPreviewRows(string net)
    {
        // Replaces every row with one label; later updateFromNetwork calls reuse that label
        // through syncRowCount.
        netSection.Clear();
        netSection.Add(new Label { text = net });
    }

    public void updateFromCamera(Camera camera)
    {
        int count = camera.GetUniversalAdditionalCameraData().lightCullingState.lastShadowRequestCount;
        shadowLabel.text = $"Shadow request count: {count,5} ({count / 6,5})";
    }

    public void updateFromNetwork(NetworkManager networkManager)
    {
        if (!visible) return;

        // Adds or removes labels at the end until the count matches, keeping existing labels so
        // only their text changes.
        void syncRowCount(int desired)
        {
            while (netSection.childCount < desired)
                netSection.Add(new Label());
            while (netSection.childCount > desired)
                netSection.RemoveAt(netSection.childCount - 1);
        }

        if (networkManager is Server server)
        {
            ulong serverTick = PiperMain.p.game.world.data.currentTick;
            titleLabel.text = $"server tick: {serverTick,10}";

            List<Server.ClientLagInfo> snapshot = server.getClientLagSnapshot(serverTick);

            syncRowCount(snapshot.Count);
            for (int i = 0; i < snapshot.Count; i++)
            {
                var lbl = (Label)netSection[i];
                // At 60 ticks per second, a client 120 ticks behind shows as 2.00s.
                float seconds = (snapshot[i].ticksBehind / 60f);
                float sentKb = snapshot[i].lastDiffBytesSent / 1024f;
                float rawKb = snapshot[i].lastDiffUncompressedBytes / 1024f;
                // Sent size as a share of the uncompressed size, so 256 KB sent of 1024 KB gives
                // 25.0%. An empty diff shows 0 instead of dividing by zero.
                float pct = rawKb > 0f ? 100f * sentKb / rawKb : 0f;
                // The negative width left-aligns the name in 16 columns, while the positive widths
                // right-align the numbers.
                lbl.text = $"{snapshot[i].name,-16} {seconds,6:F2}s behind ({snapshot[i].ticksBehind,4} ticks)"
                + $"  diff {sentKb,8:F1} KB of {rawKb,8:F1} KB ({pct,5:F1}%)";
            }
        }
        else if (networkManager is Client client)
        {
            titleLabel.text = "net";
            syncRowCount(1);
            ulong behind = client.getTicksBehind();
            float seconds = (float)behind / Constants.TICKS_PER_SECOND;
            ((Label)netSection[0]).text = $"behind server: {seconds,6:F2}s ({behind,4} ticks)";
        }
        else
        {
            titleLabel.text = "";
            syncRowCount(0);
        }
    }
}
