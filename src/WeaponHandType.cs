using Unity.Entities;
using UnityEngine;


/// <summary>
/// 
/// WeaponHandType
/// 
/// This enum defines how many hands are required to use a weapon.
/// It allows systems and UI to distinguish single- or two-handed weapons,
/// enabling proper animation, equipment handling, and weapon classification.
/// 
/// </summary>

public enum WeaponHandType
{
    /// <summary>
    /// Values are explicit. OneHand 0 is the default for unset fields.
    /// </summary>
    OneHand = 0,
    TwoHand = 1
}
