/*
 * An empty ECS tag component. EnemySortingSystem queries every entity that carries it.
 */
using Unity.Entities;

public struct Enemy : IComponentData { }
