/*
 * Serializable armor value plus nine per-type resistance integers, matching Damage's kinds except
 * piercing.
 */
using Unity.Entities;
using UnityEngine;

[System.Serializable]
public struct Resistance
{
    public int armor;
    public int kinetic, explosive, fire, plasma, electric, corrosive, chemical, impact, stun;
}
