using Unity.Collections;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// 
/// Weapon
/// 
/// This struct defines the properties of a weapon, including its type, damage profile,
/// firing speed, reload time, ammo capacity, and current status.
/// It is used by systems responsible for shooting, reloading, and displaying ammo status.
/// 
/// </summary>

[System.Serializable]
public struct WeaponStruct
{
    /// <summary>
    /// Serializable counterpart of EntityWeapon. It has no ammoType, cooldown, mag or reloading
    /// fields.
    /// </summary>
    public WeaponType type;
    public Damage damage;
    public float fireRate;
    public float accuracy;

    public float threshold;

    // Ammo
    public int magSize;        // max per magazine
    public float reloadTime;  // seconds
    public int ammo;

    // Optional
    public bool attacking;
}
