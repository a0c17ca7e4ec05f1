/*
 * Trail buffer element of position and time; up to 32 elements stay inline per entity.
 */
using Unity.Entities;
using Unity.Mathematics;

[InternalBufferCapacity(32)]
public struct TrailSample : IBufferElementData
{
    public float3 position;
    public float time;
}
