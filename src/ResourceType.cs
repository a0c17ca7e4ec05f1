using Unity.Entities;
using UnityEngine;


/// <summary>
/// 
/// ResourceType
/// 
/// This enum defines all known resource types within the game's economy and combat systems.
/// Each type represents a valid quantity-based value used for inventory, loot, and crafting.
/// 
/// </summary>

public enum ResourceType
{
    /// <summary>
    /// Values are explicit. Metal 0 is the default, so an unset field reads as Metal rather than as
    /// empty.
    /// </summary>
    Metal = 0,       // Structural & weapon material
    RareMetal = 1,   // Advanced tech upgrades
    Fuel = 2,        // Fuel for drones, crafting or generators
    /// <summary>
    /// The three ammo resources are consecutive, 3 to 5, in the same order as AmmoType's Small,
    /// Middle and Big.
    /// </summary>
    AmmoSmall = 3,   // Small ammunition (basic rifles)
    AmmoMedium = 4,   // Medium ammunition (MGs, launchers etc)
    AmmoBig = 5,   // Big  ammunition (MGs, launchers etc)
    Explosives = 6,   // Explosives - (grenades etc)
    Construction = 7,   // Core building resource
    Food = 8,   // Basic survival can be used for negotiation
    Energy = 9, // For basic electronics
    People = 10  // For negotiation 
}
