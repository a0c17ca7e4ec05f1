using Unity.Entities;
using UnityEngine;

/// <summary>
/// 
/// EquipmentSlot
/// 
/// This enum defines all available equipment slots a character can use.
/// It is categorized by body location and usage type for clarity and modularity.
/// This structure supports flexible equipment systems across NPCs, Player, and module logic.
/// 
/// </summary>

public enum EquipmentSlot
{
    // === HEAD ===
    Head = 0,
    /// <summary>
    /// Values are explicit. Inserting a slot mid-list would require renumbering every later entry.
    /// </summary>
    Helmet = 1,
    GogglesMask = 2,

    // === BODY ===
    Suit = 3,
    Vest = 4,

    // === ARMS & HANDS ===
    Gloves = 5,

    // === LEGS & FEET ===
    Pants = 6,
    Shoes = 7,

    // === UTILITY / BELT ===
    Belt = 8,
    Backpack = 9,
    SidePouch = 10,

    // === WEAPONS / TWO HANDED ===
    PrimaryA = 11,
    /// <summary>
    /// Weapon slots occupy the last values, 11 to 14.
    /// </summary>
    PrimaryB = 12,
    SecondaryA = 13,
    SecondaryB = 14
}
