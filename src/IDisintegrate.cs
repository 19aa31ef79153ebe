using UnityEngine;

// Something the disintegrator (Guns) can recycle: whether it can now, the item it uses up (None: free), and doing it
public interface IDisintegrate
{
    /// <summary>
    /// Every member takes the requesting mode, so an implementation can answer differently per
    /// mode.
    /// </summary>
    void Disintegrate(InteractionMode interactionMode);
    bool CanBeDisintegrated(InteractionMode interactionMode);
    InventoryItemPrototypeId GetCost(InteractionMode interactionMode);
    GameObject GetGameObject();
}
