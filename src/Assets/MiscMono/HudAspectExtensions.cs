
/// <summary>
/// Maps each fixed HUD aspect choice to its width-over-height ratio and its display label; any
/// other value, such as Auto, gives a ratio of 0 and the label "Auto".
/// </summary>
public static class HudAspectExtensions
{
    public static float Ratio(this HudAspect aspect)
    {
        switch (aspect)
        {
            case HudAspect.Ratio16x9: return 16f / 9f;
            case HudAspect.Ratio16x10: return 16f / 10f;
            case HudAspect.Ratio21x9: return 21f / 9f;
            case HudAspect.Ratio32x9: return 32f / 9f;
            case HudAspect.Ratio4x3: return 4f / 3f;
            // For example, Ratio16x9 yields 16/9 ≈ 1.78, so a result of 0 marks a value with no
            // fixed ratio.
            default: return 0f;
        }
    }

    public static string DisplayName(this HudAspect aspect)
    {
        switch (aspect)
        {
            case HudAspect.Ratio16x9: return "16:9";
            case HudAspect.Ratio16x10: return "16:10";
            case HudAspect.Ratio21x9: return "21:9";
            case HudAspect.Ratio32x9: return "32:9";
            case HudAspect.Ratio4x3: return "4:3";
            default: return "Auto";
        }
    }
}
