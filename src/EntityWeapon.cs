using Unity.Collections;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// 
/// EntityWeapon
/// 
/// This struct defines the properties of a weapon, including its type, damage profile,
/// firing speed, reload time, ammo capacity, and current status.
/// It is used by systems responsible for shooting, reloading, and displaying ammo status.
/// 
/// </summary>
public struct EntityWeapon : IComponentData
{
    /// <summary>
    /// Mirrors most of WeaponStruct's fields. A change to one may need a matching change in the
    /// other.
    /// </summary>
    public WeaponType type;
    public Damage damage;
    public AmmoType ammoType;

    public float fireRate;
    public float accuracy;
    public float cooldown;
    public bool attacking;

    public float threshold;

    public int magSize;        // max per magazine
    /// <summary>
    /// Keep mag between 0 and magSize. Reserve ammo is tracked separately in ammo.
    /// </summary>
    public int mag;         // current loaded ammo

    public float reloadTime;  // seconds
    public float reloading;

    public int ammo;          // reserve / pool
}
