/*
 * Serializable group of ten integer damage values, one field per damage kind, with no total
 * stored.
 */
using Unity.Entities;
using UnityEngine;

[System.Serializable]
public struct Damage
{
    public int kinetic;
    public int piercing;
    public int explosive;
    public int fire;
    public int plasma;
    public int electric;
    public int corrosive;
    public int chemical;
    public int impact;
    public int stun;
}
