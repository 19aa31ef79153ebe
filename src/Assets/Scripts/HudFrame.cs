using UnityEngine;
using UnityEngine.UIElements;

// Applies the player's in-game HUD-aspect preference as horizontal insets:
//   - ApplyToLayers (in-game): each layer is inset left and right from the root's region.
//   - ApplyToMenu (menus): the inset is added to the container's horizontal padding.
public static class HudFrame
{
    // Extra horizontal padding added on each side of menu containers.
    const float MenuEdgePadding = 32f;

    // Horizontal pixels to crop from each side of the root region so its content sits
    // inside the requested ratio. Returns 0 when the root has no resolved size yet or the
    // ratio is not positive.
    public static float Inset(VisualElement root)
    {
        float rootWidth = root.resolvedStyle.width;
        float rootHeight = root.resolvedStyle.height;
        // The negated comparison also rejects NaN, which a resolved size can hold before layout.
        if (!(rootWidth > 0) || !(rootHeight > 0)) return 0f;

        float ratio = PiperMain.p.settings.hudAspect.Ratio();
        if (!(ratio > 0)) return 0f;

        // For example, a 2560x1080 root at ratio 16/9 gives (2560 - 1920) / 2 = 320. A root
        // narrower than the ratio gives 0.
        return Mathf.Max(0f, (rootWidth - rootHeight * ratio) / 2f);
    }

    public static void ApplyToLayers(VisualElement root, VisualElement[] layers)
    {
        float inset = Inset(root);
        foreach (VisualElement layer in layers)
        {
            layer.style.width = StyleKeyword.Auto; // width back to auto so the left/right insets apply
            // The values are only recomputed when called, so callers must call again after the
            // root resizes.
            layer.style.left = inset;
            layer.style.right = inset;
        }
    }

    public static void ApplyToMenu(VisualElement root, VisualElement container)
    {
        float inset = Inset(root);
        // Padding is assigned rather than added, so repeated calls do not accumulate.
        container.style.paddingLeft = MenuEdgePadding + inset;
        container.style.paddingRight = MenuEdgePadding + inset;
    }
}
