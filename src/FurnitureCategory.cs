using Unity.Entities;
using UnityEngine;


/// <summary>
/// Defines all valid furniture/building categories.
/// Used for icon lookup, organization, filters, build tabs, UI groups.
/// Comments are short because the Inspector_Name should be self-explanatory.
/// </summary>
public enum FurnitureCategory
{
    /// <summary>
    /// None is 0 and the default, so an unassigned field reads as not furniture. Turrets appear
    /// under both Electronics and Defense, so the categories overlap. Misc is the highest value, 9.
    /// New categories go after it so existing numbers stay stable.
    /// </summary>
    None = 0,  // not furniture

    // ---- Structure / Base Building ----
    Structure = 1,   // walls, floors, foundations, roofs, doors, windows

    // ---- Storage / Resources ----
    Storage = 2,   // chests, crates, shelves, cabinets, closets

    // ---- Functional / Workstations ----
    Utility = 3,   // benches, workbenches, furnaces, crafting, forges

    // ---- Electronics / Machines ----
    Electronics = 4,   // TVs, consoles, power gens, turrets, generators

    // ---- Lighting ----
    Lighting = 5,   // lamps, chandeliers, candles, torches

    // ---- Decoration / Aesthetics ----
    Decoration = 6,   // paintings, plants, statues, rugs, carpet, posters

    // ---- Defense / Security ----
    Defense = 7,   // turrets, alarms, razor wire, security cams

    // ---- Seating / Comfort ----
    Comfort = 8,   // chairs, beds, sofas, stools

    // ---- Misc ----
    Misc = 9    // anything that doesn't fit the above, catch-all placeholder
}
