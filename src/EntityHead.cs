/*
 * ECS component linking a head entity back to its Parent entity.
 */
using Unity.Entities;

public struct EntityHead : IComponentData { public Entity Parent; }
