using Unity.Entities;
using UnityEngine;

/// <summary>
/// Defines the available ammunition types for ranged weapons.
/// Used by systems responsible for shooting, reloading, and ammo management.
/// </summary>
public enum AmmoType
{
    /// <summary>
    /// Values are implicit, 0 to 3. Reordering changes the stored integer of each member.
    /// </summary>
    Small,
    Middle,
    Big,
    Explosive
}
