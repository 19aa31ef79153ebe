/*
 * Shows the unpacker booster's upgrade state: the upgrade objects are active, and the fluid boost
 * adder is hidden, exactly when upgrade 1 is installed. resetVisualisation finds every
 * UpgradeAddPart child, sets each one's visibility from its own upgrade index, and caches the
 * index-1 adder, which updateVisualisation then reuses.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;

using Random = UnityEngine.Random;
using UnityEngine.UIElements;

public class UnpackerBoosterBehaviour : PropBehaviour, IAmMovable
{
    public UnpackerBoosterBehaviour() : base(PropPrototypeId.UnpackerBooster) { }
    
    PropHandle IAmMovable.GetHandle()
    {
        return propHandle;
    }
    
    GameObject IAmMovable.GetGameObject()
    {
        return gameObject;
    }

    public GameObject[] upgradeObjects;
    
    /// <summary>
    /// Set only in resetVisualisation, and stays null if no adder has upgradeIndex 1, so
    /// resetVisualisation must run before updateVisualisation.
    /// </summary>
    private UpgradeAddPart fluidBoostAdder;

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        
        fluidBoostAdder.SetAllowVisibility(!propHandle.p->getUpgraded(1));
        foreach (GameObject upgradeObject in upgradeObjects)
            upgradeObject.SetActive(propHandle.p->getUpgraded(1));
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // Includes inactive children so hidden adders are also set up and can be found.
        var upgradeAdders = GetComponentsInChildren<UpgradeAddPart>(true);
        foreach (var upgradeAdder in upgradeAdders)
        {
            upgradeAdder.SetAllowVisibility(!propHandle.p->getUpgraded(upgradeAdder.upgradeIndex));
            if (upgradeAdder.upgradeIndex == 1)
                fluidBoostAdder = upgradeAdder;
        }
        foreach (GameObject upgradeObject in upgradeObjects)
            upgradeObject.SetActive(propHandle.p->getUpgraded(1));
    }
}
