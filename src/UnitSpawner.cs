/*
 * ECS spawner data: prefab, pose, radius, target spawnCount and the count spawned so far.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct UnitSpawner : IComponentData
{
    public Entity prefab;
    public float3 position;
    public quaternion rotation;
    public int spawnCount;
    public float radius;
    public int spawned;
}
