/*
 * Serializable stat block with a byte level, integer health, endurance, speed and climb speed, and
 * a three-value min/mid/max Range.
 */
using Unity.Entities;
using UnityEngine;


[System.Serializable]
public struct EntityStats
{
    public byte level;
    public int health;
    public int endurance;
    public Range range;
    public int speed;
    public int climbSpeed;
}

[System.Serializable]
public struct Range
{
    public int min;
    public int mid;
    public int max;
}
