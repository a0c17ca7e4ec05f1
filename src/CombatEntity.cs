using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// CombatEntity
/// 
/// This is the main combat entity structure used by players, NPCs, and DroneTowers.
/// It defines core stats, weapons, resistances, rotation, scoring, and combat behavior flags.
/// Used for damage calculations, spawners, and combat systems.
/// 
/// int type;
/// 0 = Enemy,
/// 1 = Unit
/// 2 = Tower
/// </summary>

public struct CombatEntity : IComponentData
{
    public int score;
    public EntityStats stats;
    /// <summary>
    /// Stored as an int, not as EntityType, so cast when comparing. 0 is Enemy, 1 Unit and 2 Tower.
    /// </summary>
    public int type; // see enum: EntityType
    public Resistance resistance;

    public float rotationSpeed;
    public float3 position;
    public quaternion rotation;
    /// <summary>
    /// The body and head rotations are kept separately from the root rotation and have their own
    /// fields.
    /// </summary>
    public quaternion bodyRotation;
    public quaternion headRotation;

    public float alignment;

    public bool destroyOnAttack;
    public bool explodeOnDestroy;
    public bool climbing;
    public float3 climbDirection;
    public float velocityY;
}
