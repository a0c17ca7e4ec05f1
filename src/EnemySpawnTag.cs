/*
 * An empty ECS tag component. Entities carrying it are matched by its type alone.
 */
using Unity.Entities;

public struct EnemySpawnTag : IComponentData { }
