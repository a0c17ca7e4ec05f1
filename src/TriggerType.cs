using Unity.Entities;


/// <summary>
/// Enumerates different types of triggers or combat-relevant conditions.
/// Flags enable combined checks or classifications for multiple states.
/// </summary>
[System.Flags]
public enum TriggerType
{
    None = 0,    // No trigger is active
    Ground = 1,  // Entity is currently on the ground
    Climb = 2,  // Entity is currently climbing or scanning climbable surfaces
    Obstacle = 4,  // Detects surrounding obstacles or large buildings
    Cover = 8,   // Used to find cover and shoot from cover
    /// <summary>
    /// The value 32 skips 16, so bit 4 is free. Keep every member a distinct single bit.
    /// </summary>
    BaseDamageTrigger = 32   // Shadow collider to trigger base damage reaction
}
