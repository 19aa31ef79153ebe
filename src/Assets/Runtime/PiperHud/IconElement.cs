/*
 * Shows an item or fluid icon as a tinted vector background. The image is loaded from Resources by
 * a path built from the lower-cased id name and kept in per-type static caches. When no asset is
 * found, ApplyIcon falls back to a plain block filled with the prototype colour and marks it with
 * a fallback class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class IconElement : VisualElement
{
    private static readonly Dictionary<InventoryItemPrototypeId, VectorImage> ItemIconCache = new Dictionary<InventoryItemPrototypeId, VectorImage>();
    private static readonly Dictionary<FluidPrototypeId, VectorImage> FluidIconCache = new Dictionary<FluidPrototypeId, VectorImage>();

    public new class UxmlFactory : UxmlFactory<IconElement> {}

    public IconElement()
    {
        AddToClassList("icon-element");
    }

    public void SetItem(InventoryItemPrototypeId id)
    {
        var proto = InventoryItemPrototypes.instance[id];
        ApplyIcon(LoadItemIcon(id), proto.color);
    }

    public void SetFluid(FluidPrototypeId id)
    {
        var proto = FluidPrototypes.instance[id];
        ApplyIcon(LoadFluidIcon(id), proto.hudColor);
    }

    /// <summary>
    /// Each branch clears what the other sets, so one element can switch between a real icon and
    /// the fallback without stale styles.
    /// </summary>
    private void ApplyIcon(VectorImage image, Color tint)
    {
        if (image != null)
        {
            style.backgroundImage = new StyleBackground(image);
            style.unityBackgroundImageTintColor = tint;
            style.backgroundColor = StyleKeyword.Null;
            RemoveFromClassList("icon-element--fallback");
        }
        else
        {
            style.backgroundImage = StyleKeyword.Null;
            style.backgroundColor = tint;
            AddToClassList("icon-element--fallback");
        }
    }

    private static VectorImage LoadItemIcon(InventoryItemPrototypeId id)
    {
        if (ItemIconCache.TryGetValue(id, out var cached))
            return cached;
        // For example, an id named Copper loads Icons/Items/icon-copper. A null result is cached
        // too, so a missing asset is not looked up again.
        var image = Resources.Load<VectorImage>("Icons/Items/icon-" + id.ToString().ToLower());
        ItemIconCache[id] = image;
        return image;
    }

    private static VectorImage LoadFluidIcon(FluidPrototypeId id)
    {
        if (FluidIconCache.TryGetValue(id, out var cached))
            return cached;
        var image = Resources.Load<VectorImage>("Icons/Fluids/icon-" + id.ToString().ToLower());
        FluidIconCache[id] = image;
        return image;
    }
}
