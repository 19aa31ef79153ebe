/*
 * Binds the shared area fluid source visuals to the small fix-foam prototype id.
 */
using UnityEngine;

public class AreaFluidSourceFixFoamSmallBehaviour : AreaFluidSourceBehaviour
{
    public AreaFluidSourceFixFoamSmallBehaviour() : base(PropPrototypeId.AreaFluidSourceFixFoamSmall)
    {
    }
}
