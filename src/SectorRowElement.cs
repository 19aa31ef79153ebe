/*
 * The constructor builds a hidden row of hex icon and name, level and time labels. UpdateRow shows
 * the row and refills the labels on each call, and ResetForRespawn clears and hides it again until
 * the next UpdateRow.
 */
using UnityEngine;
using UnityEngine.UIElements;

// One sector's row in the access-server list: its name, access level and time to the next level; hidden until the
// sector's server reports, and pulsing while the new level opens a door the player hasn't opened yet
public class SectorRowElement : VisualElement
{
    private const int MaxAccessLevel = 7;

    private readonly PulseIcon hex;
    private readonly Label levelLabel;
    private readonly Label timeLabel;

    public SectorRowElement(SectorId sector)
    {
        AddToClassList("sector-row");
        style.display = DisplayStyle.None;

        hex = new PulseIcon(
            Resources.Load<VectorImage>("Icons/sector_hex"),
            Resources.Load<VectorImage>("Icons/sector_hex_outline"),
            "sector-row-hex");
        // A sector missing from Constants.sectorColors gets gray for both the icon and its ring.
        Color tint = Constants.sectorColors.TryGetValue(sector, out Color color) ? color : Color.gray;
        hex.SetTint(tint);
        hex.SetRingTint(tint);
        Add(hex);

        var nameLabel = new Label { text = Constants.sectorNames[(int)sector] };
        nameLabel.AddToClassList("sector-row-name");
        Add(nameLabel);

        levelLabel = new Label();
        levelLabel.AddToClassList("sector-row-level");
        Add(levelLabel);

        timeLabel = new Label();
        timeLabel.AddToClassList("sector-row-time");
        Add(timeLabel);
    }

    public void UpdateRow(int accessLevel, ulong nextLevelUpTick, int lastEffort, ulong currentTick, bool needsAttention)
    {
        style.display = DisplayStyle.Flex;
        levelLabel.text = $"Level {accessLevel} / {MaxAccessLevel}";

        // Max level wins over Idle, and Idle covers both a ulong.MaxValue tick and zero effort.
        // Otherwise remaining ticks are divided by 60, so next 3600 at current 600 shows 50
        // seconds; a past tick shows zero.
        if (accessLevel >= MaxAccessLevel)
            timeLabel.text = "Max Level";
        else if (nextLevelUpTick == ulong.MaxValue || lastEffort == 0)
            timeLabel.text = "Idle";
        else
            timeLabel.text = Utils.formatSecondsAsTime((nextLevelUpTick > currentTick ? nextLevelUpTick - currentTick : 0) / 60.0);

        EnableInClassList("needs-attention", needsAttention);
        hex.SetPulsing(needsAttention);
    }

    public void ResetForRespawn()
    {
        // This restores the constructor's state, also stopping any pulse left from needsAttention.
        style.display = DisplayStyle.None;
        levelLabel.text = "";
        timeLabel.text = "";
        RemoveFromClassList("needs-attention");
        hex.SetPulsing(false);
    }
}
