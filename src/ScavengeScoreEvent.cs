/*
 * ECS component carrying one integer scavenge score value.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public struct ScavengeScoreEvent : IComponentData
{
    public int value;
}
