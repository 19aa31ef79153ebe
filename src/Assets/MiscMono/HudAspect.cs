// The aspect ratio the HUD is framed to (HudAspectExtensions.Ratio); Auto follows the screen. Saved in the settings as its number.
public enum HudAspect
{
    Auto,
    Ratio16x9,
    Ratio16x10,
    Ratio21x9,
    Ratio32x9,
    Ratio4x3
}
