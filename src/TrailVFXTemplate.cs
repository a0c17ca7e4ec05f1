/*
 * ECS template mapping a TrailType to a prefab and persist seconds.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct TrailVFXTemplate : IComponentData
{
    public TrailType type;
    public Entity prefab;
    public float persistSeconds;
}
