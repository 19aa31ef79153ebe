/*
 * Keeps an access server prop's visuals in step with its three upgrade flags and its sector.
 * resetVisualisation scans the child UpgradeAddPart components, hides the adder of each upgrade
 * already applied, and caches the adders for indices 0, 1 and 2. updateVisualisation reuses those
 * cached adders, so reset has to run before the first update. Upgrade 1 switches on the decrypt
 * workshop and the access screen, upgrade 2 the keysmith workshop, and upgrade 0 the core-cracked
 * indicator. On reset, the server's sector also picks the material for the door decals.
 */
using UnityEngine;
using UnityEngine.Serialization;

public unsafe class AccessServerBehavior : PropBehaviour
{
    /// <summary>
    /// The sector this server belongs to, picked in the prefab editor.
    /// </summary>
    [FormerlySerializedAs("_editorOnly_sectorIndex")]
    public SectorId _editorOnlySector;

    /// <summary>
    /// Set by resetVisualisation from the child adder whose upgradeIndex is 0. updateVisualisation
    /// relies on it already being assigned.
    /// </summary>
    private UpgradeAddPart crackCoreAdder;
    private UpgradeAddPart decryptModuleAdder;
    private UpgradeAddPart keysmithModuleAdder;
    public GameObject decryptWorkshop;
    public GameObject keysmithWorkshop;
    public GameObject accessScreenObject;

    public BaseIndicator coreCracked;
    public Material[] sectorMaterials;

    public AccessServerBehavior() : base(PropPrototypeId.AccessServer)
    { }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // Passing true includes inactive children, so adders hidden on an earlier reset are still
        // found and cached.
        UpgradeAddPart[] adders = GetComponentsInChildren<UpgradeAddPart>(true);
        foreach (UpgradeAddPart adder in adders)
        {
            adder.SetAllowVisibility(!propHandle.p->getUpgraded(adder.upgradeIndex));

            if (adder.upgradeIndex == 0)
            {
                crackCoreAdder = adder;
            }
            if (adder.upgradeIndex == 1)
            {
                decryptModuleAdder = adder;
            }
            if (adder.upgradeIndex == 2)
            {
                keysmithModuleAdder = adder;
            }
        }

        decryptWorkshop.SetActive(propHandle.p->getUpgraded(1));
        keysmithWorkshop.SetActive(propHandle.p->getUpgraded(2));
        accessScreenObject.SetActive(propHandle.p->getUpgraded(1));

        coreCracked.SetState(propHandle.p->getUpgraded(0), false);

        // Apply the server's sector material to every door decal changer.
        SectorId sector = propHandle.p->data.accessServer.sector;
        // SectorId.None skips the material change, and so does a sector whose index falls outside
        // sectorMaterials. For example, with three materials a sector index of 3 leaves the doors
        // on their current material.
        if (sector != SectorId.None && sectorMaterials != null && sectorMaterials.Length > (int)sector)
        {
            var material = sectorMaterials[(int)sector];
            foreach (DoorSectorMaterialChanger changer in GetComponentsInChildren<DoorSectorMaterialChanger>())
            {
                changer.SetMaterial(material);
            }
        }
    }

    public override void updateVisualisation()
    {
        base.updateVisualisation();

        crackCoreAdder.SetAllowVisibility(!propHandle.p->getUpgraded(0));
        decryptModuleAdder.SetAllowVisibility(!propHandle.p->getUpgraded(1));
        keysmithModuleAdder.SetAllowVisibility(!propHandle.p->getUpgraded(2));

        decryptWorkshop.SetActive(propHandle.p->getUpgraded(1));
        keysmithWorkshop.SetActive(propHandle.p->getUpgraded(2));
        accessScreenObject.SetActive(propHandle.p->getUpgraded(1));

        coreCracked.SetState(propHandle.p->getUpgraded(0), false);
    }
}
