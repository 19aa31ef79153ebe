// Which input InteractableSCPassthrough hands to the screen the player looks at; LeftClick is the name some screens use for Left
public enum SCInputButton
{
    Left,
    Right,
    Scroll,
    LeftClick = Left,
}
