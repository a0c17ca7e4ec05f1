/*
 * ECS component storing a single float3 position as a target point.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct BaseTargetPoint : IComponentData
{
    public float3 Position;
}
