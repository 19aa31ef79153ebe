// Stands in for UnityEngine.LayerMask and QueryTriggerInteraction, with the game's layer names.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Serializable]
    public struct LayerMask
    {
        // Unity's builtin layers, then the game's, numbered as Constants' LAYER_* masks number them.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "Player", "Water", "UI", "Terrain", "AttachSurface",
            "PipeEnd", "Hologram", "Furniture", "PipeAttachOnly", "PlayerBlockingOnly", "", "InteractionOnly", "LevelChunk",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        };

        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] : "";

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
