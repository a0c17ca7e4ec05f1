using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// 
/// EntityTracking
/// 
/// This component represents the current tracking state of a combat entity.
/// It is used by systems to store target-specific information like current target,
/// to which it should move and fire and its distance data.
/// 
/// </summary>

public struct EntityTracking : IComponentData
{
    public Entity target;
    public float3 targetPosition;
    public float distance;
    public float retargetCooldown;
    public float lastRetargetTime;
    public float ForceRetargetChance;
    /// <summary>
    /// Stored inline. Of the 64 bytes, 2 hold the length, leaving 62. That fits at most 7 entities
    /// of 8 bytes each.
    /// </summary>
    public FixedList64Bytes<Entity> candidateTargets;
}
