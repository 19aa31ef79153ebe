// The UI surfaces that register a UiPanel with UiSkins; the name prefixes each surface's skin assets (UiSkins/<surface><variant>).
public enum UiSurface
{
    Hud,
    MainMenu,
    EscapeMenu,
    DebugMenu,
    PostGame
}
