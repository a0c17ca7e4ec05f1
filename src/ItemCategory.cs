using Unity.Entities;
using UnityEngine;


/// <summary>
/// 
/// Item Categorization
/// This enum defines all known item types within the game's item system.
/// Each category groups similar items for classification, inventory placement, and spawn logic.
/// 
/// </summary>

public enum ItemCategory
{
    /// <summary>
    /// Values are explicit, 0 to 10. None is the default for unassigned items.
    /// </summary>
    None = 0,       // No category assigned
    Resource = 1,   // Basic resources
    Equipment = 2,  // Wearable gear
    Research = 3,   // Research material
    Tool = 4,       // Tools for scavenging and building
    /// <summary>
    /// Each long variant follows its base category directly: Tool 4 is followed by ToolLong 5, and
    /// Weapon 6 by WeaponLong 7.
    /// </summary>
    ToolLong = 5,   // Long tools like lumberjack, faling, mineing
    Weapon = 6,     // Weapon tools
    WeaponLong = 7,   // Long Weapon tools like: melee
    Building = 8,   // Necessary for construkting Buildings 
    Special = 9,   // Poitns, money any nonspecific elements
    Furniture = 10  // Interior, equipment and decoration
}
