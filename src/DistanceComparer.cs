/*
 * Orders entity-distance pairs by their float distance alone, ascending, so a sort puts the
 * nearest entity first.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

public struct DistanceComparer : IComparer<(Entity, float)>
{
    public int Compare((Entity, float) a, (Entity, float) b)
    {
        return a.Item2.CompareTo(b.Item2);
    }
}
