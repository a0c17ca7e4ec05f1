/// <summary>
/// Kind of combat entity, stored as int in CombatEntity.type.
/// </summary>
public enum EntityType
{
    /// <summary>
    /// Values must match the ints stored in CombatEntity.type, so do not renumber them.
    /// </summary>
    Enemy = 0,
    Unit = 1,
    Tower = 2
}
