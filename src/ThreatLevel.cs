/*
 * ECS component storing a single integer threat value.
 */
using Unity.Entities;

public struct ThreatLevel : IComponentData
{
    public int value;
}
