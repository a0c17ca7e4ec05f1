/*
 * Float tuning values for acceleration, fall-speed cap, ground snap, foot offset and lower border.
 */
using Unity.Entities;
using UnityEngine;

public struct PhysicsSettings : IComponentData
{
    public float acceleration;
    public float maxFallSpeed;
    public float groundSnap;
    public float footOffset;
    public float downBorder;
}
