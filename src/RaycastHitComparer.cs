/*
 * Orders raycast hits by distance, nearest first, when sorting.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaycastHitComparer : IComparer<RaycastHit>
{
    public int Compare(RaycastHit x, RaycastHit y)
    {
        return x.distance.CompareTo(y.distance);
    }
}
