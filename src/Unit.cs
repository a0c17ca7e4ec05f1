/*
 * Declares an empty ECS component that marks entities by presence alone.
 */
using Unity.Entities;

public struct Unit : IComponentData { }
