/*
 * Base for deconstructable panels that tint their parts with a material chosen by the panel's
 * sector and label the primary action Remove Panel.
 */
using UnityEngine;

public abstract class SectorPanel : DeconstructableSingleItemBehavior
{
    public Material[] sectorMaterials;
    
    public SectorId _editorOnly_sectorId = SectorId.None;

    protected SectorPanel(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        var sector = propHandle.p->data.collectable.sector;

        // The sector value indexes sectorMaterials directly, so None or a value past the array
        // leaves the materials unchanged; only active DoorSectorMaterialChanger children are
        // updated.
        if (sector != SectorId.None && sectorMaterials != null && sectorMaterials.Length > (sbyte)sector)
        {
            var sectorMaterial = sectorMaterials[(sbyte) sector];
            var changers = GetComponentsInChildren<DoorSectorMaterialChanger>();
            foreach (var changer in changers)
            {
                changer.SetMaterial(sectorMaterial);
            }
        }
    }
    public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        base.GetPrimaryVerb(out text, out actionEnabled, out errorMessage);
        text = "Remove Panel";
    }
}
