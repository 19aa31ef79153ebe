/*
 * A base UI Toolkit panel that starts hidden and ignores pointer input. Show and Hide switch the
 * "visible" class and pointer picking together, and FocusFirst focuses the first enabled tabbable
 * descendant, or the panel itself if none is found.
 */
using UnityEngine.UIElements;

public class MenuViewPanel : VisualElement
{
    public MenuViewPanel()
    {
        AddToClassList("menu-view-panel");
        pickingMode = PickingMode.Ignore;
        focusable = true;
        tabIndex = -1;
    }

    public virtual void Show()
    {
        pickingMode = PickingMode.Position;
        AddToClassList("visible");
    }

    public virtual void Hide()
    {
        RemoveFromClassList("visible");
        pickingMode = PickingMode.Ignore;
    }

    public void FocusFirst()
    {
        VisualElement target = this.Query<VisualElement>().Where(e => e.focusable && e.tabIndex >= 0 && e.enabledInHierarchy).First();
        if (target != null)
            target.Focus();
        else
            Focus();
    }
}
