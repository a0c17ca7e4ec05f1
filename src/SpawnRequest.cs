using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// Struct holding information for the unit spawner 
/// </summary>
public struct SpawnRequest : IComponentData
{
    /// <summary>
    /// Uses the same placement fields as SpawnPoint and SpawnStreamRequest: center, radius, and the
    /// hover and flying offsets.
    /// </summary>
    public Entity Prefab;
    public int Count;
    public float3 Center;
    public float Radius;
    public float HoverOffsetY;
    public float FlyingOffsetY;


}
