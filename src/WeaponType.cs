using Unity.Collections;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// 
/// WeaponType
/// 
/// This enum categorizes all available weapon types for combat.
/// It defines the broad classes of weapons used by the player, NPCs,
/// and AI DroneTower to determine behavior, animations, effects, and ammo usage.
/// 
/// </summary>

[System.Serializable]
public enum WeaponType
{
    /// <summary>
    /// Values are explicit, 0 to 5. None 0 is the default for unset weapons.
    /// </summary>
    None = 0,
    Gun = 1,
    MG = 2,
    Canon = 3,
    Launcher = 4,
    Missile = 5
}
