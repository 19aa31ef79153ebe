// The HUD's font size: Large is the HUD's own styling, Normal adds the "hud-font-normal" class. Saved in the settings as its number.
public enum HudFontSize
{
    Normal,
    Large
}
