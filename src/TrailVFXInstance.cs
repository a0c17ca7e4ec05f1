/*
 * Trail instance state: source entity, type, persist time, stop start time and playing flag.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct TrailVFXInstance : IComponentData
{
    public Entity sourceEntity;
    public TrailType type;
    public float persistSeconds;
    public double stopStartTime;
    public bool playing;
}
