using Unity.Entities;
using UnityEngine;


/// <summary>
/// Defines all possible ammo conversion paths between ammo types.
/// Used by item scripts, logistics systems, and combat logic.
/// </summary>
public enum AmmoConversion
{
    /// <summary>
    /// Values are implicit, 0 to 3. Inserting an entry in the middle renumbers every entry after
    /// it.
    /// </summary>
    SmallToMedium,
    MediumToBig,
    BigToMedium,
    MediumToSmall,
}
