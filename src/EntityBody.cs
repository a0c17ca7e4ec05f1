/*
 * ECS component linking a body entity back to its Parent entity.
 */
using Unity.Entities;

public struct EntityBody : IComponentData { public Entity Parent; }
