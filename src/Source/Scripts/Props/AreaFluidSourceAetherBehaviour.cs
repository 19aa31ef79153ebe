/*
 * Binds the shared area fluid source visuals to the aether prototype id.
 */
using UnityEngine;

public class AreaFluidSourceAetherBehaviour : AreaFluidSourceBehaviour
{
    public AreaFluidSourceAetherBehaviour() : base(PropPrototypeId.AreaFluidSourceAether)
    {
    }
}
