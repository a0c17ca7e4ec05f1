/*
 * ECS request component naming which TrailType should play.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public struct TrailPlayRequest : IComponentData
{
    public TrailType type;
}
