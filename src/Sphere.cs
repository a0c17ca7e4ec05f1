using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// 
/// Sphere
/// 
/// This component represents a spherical shape in world space.
/// It is used for collision detection
/// 
/// </summary>

public struct Sphere : IComponentData
{
    /// <summary>
    /// Position plus radius. The default is a zero-radius sphere at the origin.
    /// </summary>
    public float3 position;
    public float radius;
}
