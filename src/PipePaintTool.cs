/*
 * Paint mode unlocked by the base research, whose per-frame update does nothing and always reports
 * false.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

public class PipePaintTool : InteractionMode
{
    public float interactionRange = 10f;
    public LayerMask pipeLayer;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "paint-mode";
    }

    public override string GetEnglishName()
    {
        return "Paint mode";
    }

    public override bool ModeUpdate()
    {
        return false;
    }
}
