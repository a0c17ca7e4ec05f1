/*
 * Oriented box: center, rotation plus a stored inverse rotation, half-extents and a direction.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct Box : IComponentData
{
    public float3 position;
    public quaternion rotation;
    public quaternion inverseRotation;
    public float3 halfExtents;
    public float3 direction;
}
