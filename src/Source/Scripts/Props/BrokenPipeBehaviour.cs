/*
 * Shows at most one of the broken pipe's meshes: the one whose position in pipeObjects matches the
 * prop's junk meshIndex. An index outside the array leaves every mesh hidden.
 */
using UnityEngine;

public unsafe class BrokenPipeBehaviour : PropBehaviour
{
    public GameObject[] pipeObjects;

    public int meshIndex;

    public BrokenPipeBehaviour() : base(PropPrototypeId.BrokenPipe)
    {
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.BrokenPipe);
        for (int i = 0; i < pipeObjects.Length; i++)
        {
            pipeObjects[i].SetActive(prop->data.junk.meshIndex == i);
        }
    }
}
