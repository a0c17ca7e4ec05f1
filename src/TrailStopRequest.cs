/*
 * ECS request naming a TrailType to stop, with a fade-out override value.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public struct TrailStopRequest : IComponentData
{
    public TrailType type;
    public float fadeOutOverride;
}
