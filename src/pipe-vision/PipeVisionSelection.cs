/*
 * Computes the sets of props and pipe connection pairs to highlight, plus greyscale dimming for
 * everything else. Each compute method clears both sets and refills them. From a prop, it walks
 * everything upstream and downstream. From a pipe, it traces each end across the pipe and walks
 * onward from the prop it reaches. From prototypes, it picks every live prop of those types.
 * `follow` traces one pipe through pass-throughs and adds every pipe segment and prop it crosses,
 * so the walks fill both sets as a side effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class PipeVisionSelection
{
    const float dimBrightness = 0.2f;

    public static Color32 dim(Color32 color)
    {
        // Luminance weights scaled to 20%. For example, white (255,255,255) gives 51 and pure red
        // (255,0,0) gives 54.2 × 0.2 = 10.8, which truncates to 10. Alpha is kept.
        byte dimmed = (byte)((color.r * 0.2126f + color.g * 0.7152f + color.b * 0.0722f) * dimBrightness);
        return new Color32(dimmed, dimmed, dimmed, color.a);
    }

    // floating point version of the above
    public static Vector3 dim(Vector3 color)
    {
        float dimmed = (color.x * 0.2126f + color.y * 0.7152f + color.z * 0.0722f) * dimBrightness;
        return new Vector3(dimmed, dimmed, dimmed);
    }

    public readonly HashSet<PropHandle> props = new HashSet<PropHandle>();
    public readonly HashSet<ConnectionPair> pipes = new HashSet<ConnectionPair>();

    // select every allocated prop of the given prototypes
    public unsafe void computeFromPropTypes(World world, params PropPrototypeId[] prototypeIds)
    {
        props.Clear();
        pipes.Clear();
        // Walks every slab slot; the allocated check skips freed slots.
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && System.Array.IndexOf(prototypeIds, prop->prototypeId) >= 0)
            {
                props.Add(prop->getHandleToSelf());
            }
        }
    }

    public unsafe void computeFromProp(World world, PropHandle selected)
    {
        props.Clear();
        pipes.Clear();

        // A stale or null handle leaves both sets empty.
        if (world.tryGet(selected) == null)
            return;

        props.Add(selected);
        walk(world, selected, ConnectionPointType.Input);
        walk(world, selected, ConnectionPointType.Output);
    }

    // from a selected pipe: everything upstream and downstream
    public unsafe void computeFromPipe(World world, ConnectionPair selected)
    {
        props.Clear();
        pipes.Clear();

        if (world.tryGet(selected.a) == null || world.tryGet(selected.b) == null)
            return;

        // Following from one end crosses the pipe to the prop on the far side. The walk then takes
        // that prop's connection points of the opposite type: an input reached leads on through
        // outputs.
        foreach (ConnectionPointHandle end in new[] { selected.a, selected.b })
        {
            ConnectionPoint* far = follow(world, end);
            if ((nuint)far == 0)
                continue;

            PropHandle owner = world.get(far->owner)->owner;

            var reverse = far->connectionType == ConnectionPointType.Input
                ? ConnectionPointType.Output
                : ConnectionPointType.Input;
            walk(world, owner, reverse);
        }
    }

    // depth-first walk in one direction; pipes and pass-throughs met on the way
    // are collected by follow
    private unsafe void walk(World world, PropHandle start, ConnectionPointType direction)
    {
        // The same direction is followed on every prop reached, so one call covers only one side.
        // `seen` stops cycles within a walk, but `props` collects results across calls.
        props.Add(start);
        var seen = new HashSet<PropHandle> { start };
        var frontier = new Stack<PropHandle>();
        frontier.Push(start);
        while (frontier.Count > 0)
        {
            Prop* prop = world.tryGet(frontier.Pop());
            if ((nuint)prop == 0)
                continue;

            for (int i = 0; i < prop->nodeCount; i++)
            {
                Node* node = prop->getNode(i).p;
                for (int j = 0; j < node->connectionPointCount; j++)
                {
                    ConnectionPointHandle point = node->getConnectionPoint(j);
                    ConnectionPoint* cp = world.tryGet(point);
                    if ((nuint)cp == 0 || cp->connectionType != direction)
                        continue;

                    ConnectionPoint* far = follow(world, point);
                    if ((nuint)far == 0)
                        continue;

                    PropHandle other = world.get(far->owner)->owner;
                    if (seen.Add(other))
                    {
                        frontier.Push(other);
                    }
                }
            }
        }
    }

    // the pipe walk: partners one after another, descending through pass-throughs,
    // stopping at the first non-pass-through connection point.
    private unsafe ConnectionPoint* follow(World world, ConnectionPointHandle start)
    {
        var point = start;
        while (true)
        {
            ConnectionPoint* cp = world.tryGet(point);
            if ((nuint)cp == 0)
                return null;

            ConnectionPoint* partner = world.tryGet(cp->connectedTo);
            if ((nuint)partner == 0)
                return null;

            pipes.Add(new ConnectionPair(world, point, cp->connectedTo));
            props.Add(world.get(partner->owner)->owner);
            // A pass-through partner does not end the trace; the loop resumes from that
            // pass-through's other side.
            if (!NodeLogic.isPassThrough(partner->connectionType))
                return partner;

            // continue from the pass-through's other side
            point = NodeLogic.passThroughOtherSide(world, partner)->getHandleToSelf();
        }
    }
}
