// The menus whose open time SessionActivityLog keeps; the number indexes its per-menu arrays.
public enum MenuId
{
    Main,
    Debug,
    Escape
}
