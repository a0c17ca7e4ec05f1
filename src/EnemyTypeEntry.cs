/*
 * Buffer element: a prefab plus weight, threat minimum, group size range and cost.
 */
using Unity.Entities;

public struct EnemyTypeEntry : IBufferElementData
{
    public Entity Prefab;
    public int Weight;
    public int ThreatMin;
    public int GroupMin;
    public int GroupMax;
    public int Cost;
}
