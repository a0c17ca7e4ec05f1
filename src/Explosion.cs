/*
 * ECS component describing an explosion by position, float strength and integer type.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct Explosion : IComponentData
{
    public float3 position;
    public float strength;
    public int type;
}
