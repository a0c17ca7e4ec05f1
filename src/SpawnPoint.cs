/*
 * ECS spawn point: center position, radius, lane id, and hover and flying height offsets.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct SpawnPoint : IComponentData
{
    public float3 Position;
    public float Radius;
    public ushort LaneId;
    public float HoverOffsetY;
    public float FlyingOffsetY;
}
